/*
 * Calls DontDestroyOnLoad from Awake so Unity keeps this component's object when a new scene
 * loads.
 */
using UnityEngine;

namespace BackEnd.Utils
{
    public class DontDestroyOnLoadManager : MonoBehaviour
    {
        void Awake()
        {
            DontDestroyOnLoad(this);
        }
    }
}

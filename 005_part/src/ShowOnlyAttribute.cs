/*
 * An empty Unity PropertyAttribute that marks serialized fields and holds no data.
 */
using UnityEngine;

public class ShowOnlyAttribute : PropertyAttribute
{    
}

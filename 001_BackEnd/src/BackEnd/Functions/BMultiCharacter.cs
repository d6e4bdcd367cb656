/*
 * Gives access to the multi-character functions through a shared MultiCharacterCharacter instance.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class BMultiCharacter : Singleton<BMultiCharacter>
    {
        public MultiCharacterCharacter Character;
        
        public BMultiCharacter()
        {
            // Holds the shared MultiCharacterCharacter singleton instead of a new instance, so
            // both reach the same object.
            Character = Singleton<MultiCharacterCharacter>.GetInstance;
        }
    }
}

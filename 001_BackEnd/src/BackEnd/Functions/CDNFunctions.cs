/*
 * Groups the content and probability function singletons behind one singleton, taking both from
 * their GetInstance accessors when it is built, and adds an identity string helper and a
 * two-string pair type.
 */
using BackEnd.Utils;
using LitJson;

namespace BackEnd.Functions
{
    public class CDNFunctions : Singleton<CDNFunctions>
    {
        public ContentFunctions Content;

        public ProbabilityContentFunctions Probability;
        
        public CDNFunctions() {
            Content = ContentFunctions.GetInstance;
            Probability = ProbabilityContentFunctions.GetInstance;
        }

        internal static string PassThrough(string value)
        {
            return value;
        }

        internal class PathPair
        {
            internal string FirstValue;

            internal string SecondValue;
        }
    }
}

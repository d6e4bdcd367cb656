using Repository.FrontendRepository.Interface;
using Repository.Helper;

namespace Repository.FrontendRepository.Implement
{
    /// <summary>
    /// global:: resolves the name from the root namespace.
    /// </summary>
    public class FrontendRepository : global::Repository.BaseRepository.Implement.BaseRepository, IFrontendRepository
    {
        public FrontendRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }
    }
}

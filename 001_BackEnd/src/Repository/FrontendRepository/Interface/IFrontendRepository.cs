using Repository.BaseRepository.Interface;

namespace Repository.FrontendRepository.Interface
{
    /// <summary>
    /// Frontend code gets the base table operations and nothing else.
    /// </summary>
    public interface IFrontendRepository : IBaseRepository
    {
    }
}

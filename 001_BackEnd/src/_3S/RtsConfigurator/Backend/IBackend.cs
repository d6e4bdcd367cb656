/*
 * The contract each output generator implements: a name, a description and output creation.
 */
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	public interface IBackend
	{
		string GetName();
    
    string GetDescription();

    void CreateOutput(string stFile,FrontendHandler frontend);
  }
}

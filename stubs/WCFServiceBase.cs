// Stand-in for the plug-in host's WCF service base (LANDETRO.Common.WCF.Base), which is not part of this
// repository: just enough for the host's keep-alive call to reach the plug-in.
namespace LANDETRO.Common.WCF.Base
{
    public interface IServiceBaseCommon
    {
        void Alive();
    }

    public abstract class WCFServiceBase
    {
        /// <summary>
        /// Answers the host's keep-alive call by returning.
        /// </summary>
        public void Alive()
        {
        }
    }
}

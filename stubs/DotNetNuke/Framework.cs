// Stand-in of the DNN Platform API (the host, not rebuilt): service locator and script registration.
using System;

namespace DotNetNuke.Framework
{
    /// <summary>Gives one instance of TContract, made by TSelf's factory on first use.</summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : ServiceLocator<TContract, TSelf>, new()
    {
        private static readonly Lazy<TContract> instance =
            new Lazy<TContract>(() => ((ServiceLocator<TContract, TSelf>)new TSelf()).GetFactory()());

        public static TContract Instance
        {
            get { return instance.Value; }
        }

        protected abstract Func<TContract> GetFactory();
    }
}

namespace DotNetNuke.Framework.JavaScriptLibraries
{
    public static class JavaScript
    {
        /// <summary>The stand-in site serves no script libraries, so a request for one is not kept.</summary>
        public static void RequestRegistration(string jsname)
        {
        }
    }
}

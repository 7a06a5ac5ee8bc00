using System.Reflection;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// The kind of this build, from its configuration: Release is production, Beta is beta, any other is dev
    /// </summary>
    public class BuildKindController
    {
        private static readonly string _configuration =
            typeof(BuildKindController).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;

        public virtual bool IsProdBuild()
        {
            return _configuration == "Release";
        }

        public virtual bool IsBetaBuild()
        {
            return _configuration == "Beta";
        }

        public virtual bool IsDevBuild()
        {
            return !IsProdBuild() && !IsBetaBuild();
        }
    }
}

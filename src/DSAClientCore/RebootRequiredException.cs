using System;

namespace DSAClientCore
{
    /// <summary>
    /// Installs can't start while a reboot is pending
    /// </summary>
    public class RebootRequiredException : Exception
    {
        public RebootRequiredException() : base("A reboot is pending")
        {
        }
    }
}

using System;

namespace Elrolix
{
    // An attribute for IL2CPP which signals that whatever code it is applied to should never be stripped, as it is required by the time the IL2CPP code comes around to execute it.
    [AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Public fields allow usages such as [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}

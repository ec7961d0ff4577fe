using System;

namespace Engine
{
    /// <summary>
    /// Defines the configuration properties of the static property or field.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
    public class ConfigAttribute : Attribute
    {
        /// <summary>
        /// These fields are set only in the constructor, so the values never change afterwards.
        /// </summary>
        string groupPath;
        string name;

        /// <summary>
        /// Both arguments are stored as given, with no checks, so null or empty values pass through
        /// unchanged.
        /// </summary>
        public ConfigAttribute( string groupPath, string name )
        {
            this.groupPath = groupPath;
            this.name = name;
        }

        /// <summary>
        /// Gets configuration group path.
        /// </summary>
        public string GroupPath
        {
            get { return groupPath; }
        }

        /// <summary>
        /// Gets configuration parameter name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }
    }
}

/*
 * Pairs a regular expression with an IfcCreatorApp in an immutable struct whose fields are set
 * only by the constructor.
 */
using System.Text.RegularExpressions;

namespace BIMModule
{
    /// <summary>
    /// A default instance skips the constructor, so its Regex is null.
    /// </summary>
    internal struct IfcCreatorAppDescriptor
    {
        private readonly Regex regex;
        private readonly IfcCreatorApp application;

        public IfcCreatorAppDescriptor(Regex aRegex, IfcCreatorApp app)
        {
            this.regex = aRegex;
            this.application = app;
        }

        public Regex Regex => this.regex;

        public IfcCreatorApp Application => this.application;
    }
}

using System;
using System.Reflection;

namespace TabletDirector.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Describes a type model.
    /// </summary>
    public interface IModelDocumentationProvider
    {
        /// <summary>
        /// Gets the documentation.
        /// </summary>
        /// <param name="member">The MemberInfo.</param>
        /// <returns>The MemberInfo documentation.</returns>
        string GetDocumentation(MemberInfo member);

        /// <summary>
        /// Gets the documentation.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The type documentation.</returns>
        string GetDocumentation(Type type);
    }
}

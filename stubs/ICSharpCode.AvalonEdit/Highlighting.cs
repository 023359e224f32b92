/*
 * Stand-in for ICSharpCode.AvalonEdit's highlighting API: the manager that resolves definitions
 * and the .xshd loader, which reads the definition's name from its SyntaxDefinition root.
 */
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private sealed class XshdDefinition : IHighlightingDefinition
        {
            public string Name { get; init; }
        }

        /// <summary>
        /// Throws XmlException when the document is not a SyntaxDefinition.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition")
                throw new XmlException("Not a highlighting definition: " + reader.LocalName);
            return new XshdDefinition { Name = reader.GetAttribute("name") };
        }
    }
}

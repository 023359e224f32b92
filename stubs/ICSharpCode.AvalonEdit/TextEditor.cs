/*
 * Stand-in for ICSharpCode.AvalonEdit's TextEditor: a plain editable text box that keeps the
 * highlighting definition it is given. Syntax colouring is a renderer and is not rebuilt here.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>Stand-in: PowerBios imports this namespace and uses nothing in it.</summary>
    public static class RenderingNamespace { }
}

/*
 * Finds every Hyperlink in a FlowDocument by walking its logical tree, and hooks each one so that
 * clicking it opens the address in the shell rather than inside the application. Only hyperlinks
 * present at the time of the call are hooked, and calling it twice on one document attaches the
 * handler twice.
 */
using System.Windows.Documents;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ServeToMe.Utility
{
    class FlowDocumentLinkHandler
    {
        public static void SubscribeToAllHyperlinks(FlowDocument flowDocument)
        {

            foreach (DependencyObject visual in GetVisuals(flowDocument))
            {
                var hyperlink = visual as Hyperlink;
                if (hyperlink != null)
                    hyperlink.RequestNavigate += link_RequestNavigate;
            }
        }

        /// <summary>
        /// Depth-first walk of the logical tree, yielding each dependency object before its
        /// descendants.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            // Only logical children are visited, so anything that exists only in a template's
            // visual tree is not reached.
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                var depChild = child as DependencyObject;
                // Plain strings and other children that are not dependency objects are skipped.
                if (depChild == null)
                    continue;

                yield return depChild;

                // Each nesting level adds one nested iterator, so a parent is yielded before
                // everything below it.
                foreach (var descendant in GetVisuals(depChild))
                    yield return descendant;
            }
        }

        public static void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {            
            // Opens the link with the shell's default handler; marking it handled stops in-app
            // navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}

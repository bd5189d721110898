/*
 * Builds a settings screen in code with a translated title and an Edit toolbar item. The content
 * is a stack layout holding a settings-style table view with one section and one text cell.
 */
using I18NPortable;
using Xamarin.Forms;

namespace itoken.View
{
    public class SettingPage : ContentPage
    {
        public SettingPage()
        {
            // The title is translated once here, so a later change to SelectedLanguage does not
            // update a page already built.
            Title = "SettingPage.Title".Translate();

            ToolbarItems.Add(new ToolbarItem("Edit".Translate(), null, () =>
            {

            }, ToolbarItemOrder.Primary, 0));

            var tableView = new TableView
            {
                RowHeight = 44,
                Intent = TableIntent.Settings,
                Root = new TableRoot
                {
                    new TableSection ("Football")
                    {
                        new TextCell
                        {
                            Text = "TextCell Text",
                            Detail = "TextCell Detail"
                        }
                    }
                }
            };

            var stack = new StackLayout();
            stack.Children.Add(tableView);

            Content = stack;
        }
    }
}

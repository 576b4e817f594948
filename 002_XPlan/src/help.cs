/*
 * Opens the help for a page as a modal dialog. The About page gets its own window. Any other page
 * loads "<page name>.html" into a HelpWindow, with "Index.html" as its home page. If loading
 * fails, the error is shown and no window opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public class Help
    {
        static public void ShowHelp(HelpPage page, Window owner)
        {
            // About opens with no owner and skips the title, file and error handling used for the
            // other pages.
            if (page == HelpPage.About)
            {
                AboutWindow winAbout = new AboutWindow();
                winAbout.ShowDialog();
            }
            else
            {
                HelpWindow winHelp = new HelpWindow();
                // The default title is the bare enum name. The switch below replaces it only for
                // the four names that need spaces.
                winHelp.HelpTitle = "XPlan - " + page.ToString();
                winHelp.fileName = page.ToString() + ".html";
                winHelp.homeFileName = HelpPage.Index.ToString() + ".html";
                switch (page)
                {
                    case HelpPage.AndroidViewer: winHelp.HelpTitle = "XPlan - Android Viewer"; break;
                    case HelpPage.SearchSyntax: winHelp.HelpTitle = "XPlan - Search Syntax"; break;
                    case HelpPage.LicenseAgreement: winHelp.HelpTitle = "XPlan - License Agreement"; break;
                    case HelpPage.Hierarchy: winHelp.HelpTitle = "XPlan - Hierarchical Logic"; break;
                }
                winHelp.Owner = owner;
                try
                {
                    // Update builds the path and starts navigation. If it throws, the dialog is
                    // never shown.
                    winHelp.Update();
                }
                catch (Exception e)
                {
                    Main.Prompt.ShowError(e);
                    return;
                }
                winHelp.ShowDialog();
            }
        }
    }
}

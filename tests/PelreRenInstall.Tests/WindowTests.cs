/*
 * Checks the installer window's initial look without its install work: title, icon, a visible
 * status line, and hidden download progress controls.
 */
using System;
using System.Windows.Forms;
using Melverex;
using Xunit;

namespace PelreRenInstall.Tests
{
    public class WindowTests
    {
        [Fact]
        public void WindowShowsStatusLineWithDownloadProgressHidden()
        {
            // CreateDelegate binds the form's own handler by name, so the equal delegate can be
            // removed before Show raises Load.
            using (var form = new Melverex.PelreRenInstall())
            {
                // The window alone: the install chain that Load starts is tested in InstallTests.
                form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "landpagesample_Load");
                form.Show();
                Assert.Equal("PelreRen Installer", form.Text);
                Assert.NotNull(form.Icon);
                // Controls is looked up by control Name, here the status label.
                Control status = form.Controls["lblname"];
                Assert.Equal("Please Wait While Processing...", status.Text);
                Assert.True(status.Visible);
                foreach (string name in new[] { "labelDownloaded", "labelPerc", "labelSpeed", "progressBar1" })
                {
                    // Passing the name as the message reports which control was visible.
                    Assert.False(form.Controls[name].Visible, name);
                }
            }
        }
    }
}

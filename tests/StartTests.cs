using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Stitch;
using Xunit;

namespace Stitch.Tests;

public class StartTests
{
    [Fact]
    public void MainWindowOpensAndShowsTheAppOnceThePageIsUp()
    {
        using var form = new MainForm();
        form.Show();
        var web = form.Controls.OfType<WebView2>().Single();
        var label = form.Controls.OfType<Label>().Single();
        Assert.Equal("Stitch", form.Text);
        Assert.Equal(new System.Drawing.Size(850, 600), form.MinimumSize);
        var until = DateTime.Now.AddSeconds(20);
        while (label.Visible && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.False(label.Visible);
        Assert.Equal(0, form.Controls.GetChildIndex(web));
    }
}

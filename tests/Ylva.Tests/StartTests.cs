using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsAnEmptyListAndReady()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.Start())
            {
                Assert.Empty(Harness.Get<ListView>(window, "listViewEntries").Items);
                Assert.Equal("Ready", Harness.Get<ToolStripStatusLabel>(window, "statusMessage").Text);
            }
        }
    }
}

using GifClient.Model;
using GifClient.ViewModels;
using LiteDB;

namespace Gifify.Tests;

public class HistoryTests
{
    // Records written the way the tools write them when they save (Generate/Crop with BsonAutoId.ObjectId, Puzzle/Video without)
    // are listed newest first by the history window, and DeleteCmd removes one from the list and from data.db.
    [Fact]
    public void History_lists_newest_first_and_deletes_from_list_and_file()
    {
        // Under TestHome's fresh HOME, this folder starts empty for each test run.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
        Directory.CreateDirectory(dir);
        var now = DateTime.Now;
        // The database is disposed before the view model opens the same data.db file.
        using (var db = new LiteDatabase(Path.Combine(dir, "data.db")))
        {
            var col = db.GetCollection<History>("History", BsonAutoId.ObjectId);
            // CreateTime is a unique index, so every inserted record needs a different time.
            col.EnsureIndex(x => x.CreateTime, true);
            col.Insert(new History { Name = "old", Img = "/tmp/old.gif", Size = "10x10", FileSize = 1, CreateTime = now.AddMinutes(-2) });
            db.GetCollection<History>("History").Insert(new History { Name = "new", Img = "/tmp/new.gif", Size = "10x10", FileSize = 1, CreateTime = now });
            col.Insert(new History { Name = "mid", Img = "/tmp/mid.gif", Size = "10x10", FileSize = 1, CreateTime = now.AddMinutes(-1) });
        }

        var vm = new HistoryViewModel();
        Assert.Equal(["new", "mid", "old"], vm.Items.Select(h => h.Name));

        // The list is newest first, so Items[1] is "mid".
        vm.DeleteCmd.Execute(vm.Items[1]);

        Assert.Equal(["new", "old"], vm.Items.Select(h => h.Name));
        // A second view model reads data.db again, which shows the delete reached the file and not
        // only the list.
        Assert.Equal(["new", "old"], new HistoryViewModel().Items.Select(h => h.Name));
    }
}

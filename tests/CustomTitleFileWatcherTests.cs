using System;
using System.IO;
using System.Threading;
using Plugins.CustomTitle;
using Xunit;

namespace Tests
{
    public class CustomTitleFileWatcherTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("watch").FullName;
        private readonly string _file;
        private readonly CustomTitleFileWatcher _watcher;
        private int _changes;

        public CustomTitleFileWatcherTests()
        {
            _file = Path.Combine(_root, "dir", "title.txt");
            Directory.CreateDirectory(Path.Combine(_root, "dir"));
            Directory.CreateDirectory(Path.Combine(_root, "other"));
            File.WriteAllText(_file, "a");
            _watcher = new CustomTitleFileWatcher(_file);
            _watcher.Changed += (sender, e) => Interlocked.Increment(ref _changes);
            _watcher.Start();
        }

        public void Dispose()
        {
            _watcher.Stop();
            Directory.Delete(_root, true);
        }

        /// <summary>Changes seen after the action, once the watcher has had time to report them.</summary>
        private int ChangesAfter(Action action)
        {
            var before = Volatile.Read(ref _changes);
            action();
            Thread.Sleep(700);
            return Volatile.Read(ref _changes) - before;
        }

        [Fact]
        public void Writing_replacing_and_deleting_the_file_raise_changed()
        {
            Assert.True(ChangesAfter(() => File.AppendAllText(_file, "b")) >= 1);
            File.WriteAllText(_file + ".tmp", "c");
            Assert.True(ChangesAfter(() => File.Move(_file + ".tmp", _file, true)) >= 1);
            Assert.True(ChangesAfter(() => File.Delete(_file)) >= 1);
        }

        [Fact]
        public void Renaming_the_folder_away_and_back_raises_changed_each_time()
        {
            var away = Path.Combine(_root, "away");
            Assert.Equal(1, ChangesAfter(() => Directory.Move(Path.GetDirectoryName(_file), away)));
            Assert.Equal(1, ChangesAfter(() => Directory.Move(away, Path.GetDirectoryName(_file))));
        }

        [Fact]
        public void A_file_of_the_same_name_in_another_folder_raises_nothing()
        {
            Assert.Equal(0, ChangesAfter(() => File.WriteAllText(Path.Combine(_root, "other", "title.txt"), "x")));
        }

        [Fact]
        public void A_stopped_watcher_raises_nothing()
        {
            _watcher.Stop();
            Assert.Equal(0, ChangesAfter(() => File.AppendAllText(_file, "b")));
        }
    }
}

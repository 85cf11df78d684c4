/*
 * Shows saved history records from a LiteDB file in the user's Documents folder and lets the view
 * open, reveal or delete them. The constructor reads the whole "History" collection once into
 * Items, newest CreateTime first, so the list is a snapshot taken when the window opens. After
 * that, only DeleteCmd changes it, removing a record from the database and from Items. Each
 * command is built on its first read, subscribed and added to Disposables so it is released with
 * the view model. Errors from the shell or the database are swallowed.
 */
using GifClient.Model;
using GifClient.Util;
using LiteDB;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace GifClient.ViewModels
{
    public class HistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the view and called by CloseCmd; if it is never set, closing does nothing.
        /// </summary>
        public Action CloseAction { get; set; }
        public ObservableCollection<History> Items { get; } = new ObservableCollection<History>();

        public HistoryViewModel()
        {
            // DeleteCmd builds the same path, and the two must stay identical or deletes would go
            // to a different file.
            string dbpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "data.db");

            // The database is opened only for this read and disposed right after, so the file is
            // not held open while the window is shown.
            using (var db = new LiteDatabase(dbpath))
            {
                var list = db.GetCollection<History>("History").Query().OrderByDescending(o => o.CreateTime).ToList();
                foreach (var m in list)
                {
                    Items.Add(m);
                }
            }
        }


        private ReactiveCommand closeCmd;
        public ReactiveCommand CloseCmd
        {
            get
            {
                // `??=` creates the command on the first read only, so the binding and any later
                // reads share one instance.
                return closeCmd ??= new ReactiveCommand().WithSubscribe(() => { CloseAction?.Invoke(); }).AddTo(Disposables);
            }
        }

        private ReactiveCommand<string> openFolderCmd;
        public ReactiveCommand<string> OpenFolderCmd
        {
            get
            {
                return openFolderCmd ??= new ReactiveCommand<string>().WithSubscribe((s) =>
                {
                    try
                    {
                        // The `/select,` switch opens Explorer with the given file highlighted,
                        // and the quotes keep paths with spaces in one argument.
                        Process.Start("explorer.exe", $"/select,\"{s}\"");
                    }
                    catch
                    {
                    }
                })
                   .AddTo(Disposables);
            }
        }


        private ReactiveCommand<string> openImgCmd;
        public ReactiveCommand<string> OpenImgCmd
        {
            get
            {
                return openImgCmd ??= new ReactiveCommand<string>().WithSubscribe((s) =>
                {
                    try
                    {
                        // A missing file is skipped rather than passed to the shell.
                        if (File.Exists(s))
                        {
                            Process.Start(new ProcessStartInfo(s) { UseShellExecute = true });
                        }
                    }
                    catch
                    {
                    }
                }).AddTo(Disposables);
            }
        }

        private ReactiveCommand<History> deleteCmd;
        public ReactiveCommand<History> DeleteCmd
        {
            get
            {
                return deleteCmd ??= new ReactiveCommand<History>().WithSubscribe((s) =>
                {
                    try
                    {
                        string dbpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "data.db");

                        using (var db = new LiteDatabase(dbpath))
                        {
                            var dbs = db.GetCollection<History>("History");
                            // Items is updated only after the database delete returns, so a
                            // throwing delete leaves the row on screen.
                            dbs.Delete(s.Id);
                            Items.Remove(s);
                        }
                    }
                    catch
                    {
                    }
                }).AddTo(Disposables);
            }
        }

    }
}

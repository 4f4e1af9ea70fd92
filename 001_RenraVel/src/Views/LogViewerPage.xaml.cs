/*
 * Shows the tail of the app's log file on a page and lets the user reload or empty it. On
 * construction the file is first trimmed if it has grown past a limit, and then its last lines are
 * loaded into the view model's Messages text. While the page is visible, each log-appended message
 * queues a reload on the main thread. The registration is removed when the page disappears. File
 * errors are shown in a shell alert instead of being thrown.
 */
using CommunityToolkit.Mvvm.Messaging;
using Zalrator.Application.Diagnostics;
using RenraVel.ViewModels;
using J2N.Text;
using Microsoft.Maui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ApplicationMainThread = Microsoft.Maui.ApplicationModel.MainThread;
using FileSystem = Microsoft.Maui.Storage.FileSystem;

namespace RenraVel.Views
{
    public partial class LogViewerPage : ContentPage
    {
        private LogViewModel ViewModel => BindingContext as LogViewModel;
        private readonly string _logPath = Path.Combine(FileSystem.AppDataDirectory, "logs", "log.txt");

        public LogViewerPage()
        {
            InitializeComponent();
            // LoadLog and OnClearClicked use ViewModel without a null check, so this assignment
            // must come before the first LoadLog call.
            BindingContext = new LogViewModel();
            
            // Automatically trim log to keep only last 100 lines if over 500 (only at startup)
            TrimLogKeepLast(_logPath, maxLines: 500, keepLines: 100);
            
            LoadLog();
        }


        private void LoadLog()
        {
            ViewModel.Messages = "";

            try
            {
                var builder = new StringBuilder();

                // If the file is missing, Messages stays empty and no alert is shown.
                if (File.Exists(_logPath))
                {
                    // Read the last 100 lines
                    var lastLines = ReadLastLines(_logPath, 100);

                    foreach (string line in lastLines)
                    {
                        // Blank lines are skipped, so fewer than 100 lines can appear even when
                        // the file holds more.
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            builder.Append(line).Append(Environment.NewLine);
                        }
                    }

                    ViewModel.Messages = builder.ToString();
                }
            }
            catch (Exception ex)
            {
                Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        private void OnRefreshClicked(object sender, EventArgs e)
        {
            LoadLog();
        }

        private void OnClearClicked(object sender, EventArgs e)
        {
            ViewModel.Messages = "";
            try
            {
                File.WriteAllText(_logPath, string.Empty);
            }
            catch (Exception ex)
            {
                Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Listen for log updates while this page is active
            WeakReferenceMessenger.Default.Register<LogAppendedMessage>(this, (r, m) =>
            {
                // The reload is posted to the main thread so that the bound Messages property is
                // set there, whatever thread sent the message.
                ApplicationMainThread.BeginInvokeOnMainThread(LoadLog);
            });
        }

        protected override void OnDisappearing()
        {
            // Without this, the page would keep reloading the file while it is hidden.
            WeakReferenceMessenger.Default.Unregister<LogAppendedMessage>(this);

            base.OnDisappearing();
        }

        public static List<string> ReadLastLines(string path, int lineCount)
        {
            var queue = new Queue<string>(lineCount);

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (line == null) continue;

                    if (queue.Count == lineCount)
                        queue.Dequeue();

                    queue.Enqueue(line);
                }
                return queue.ToList();
            }
        }

        public static void TrimLogKeepLast(string path, int maxLines = 500, int keepLines = 100)
        {
            if (!File.Exists(path)) return;

            // Counting stops at maxLines + 1, so a large file is not scanned to the end. For
            // example, a 501-line file reaches count 501, which is over 500, and is rewritten with
            // its last 100 lines.
            int count = 0;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                while (!sr.EndOfStream)
                {
                    sr.ReadLine();
                    count++;
                    if (count > maxLines)
                        break;
                }
            }

            if (count <= maxLines)
                return;

            var lastLines = ReadLastLines(path, keepLines);
            File.WriteAllLines(path, lastLines);
        }

    }

}

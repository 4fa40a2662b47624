// Stands in for an Android device's launcher and its user (no Android here): finds the app's
// [Application] class and its MainLauncher activity, has the Android stand-in (stubs/Android) start
// them as Android does, and then reads the screen and acts on it as a user would: taps, typing,
// dialog buttons, menu items, the back and home keys, the launcher icon, notifications and push
// notifications. The app's own classes are created and joined by the
// app's own code; this only plays the platform's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public static class Host
    {
        public const string Commands = "screen | tap <id|\"text\"> | swipe <id|\"text\"> [left|right] | type <id|\"text\"> <text> | press <positive|negative|neutral|button text|item number> | menu <id|title> | back | call <object.method> <argument> | wait [seconds] | home | launcher | notification <id> | push <name=value ...> | quit (<command> & answers once another screen shows)";

        // The intents for other apps (a browser, a file viewer) told on the screen so far.
        private static int s_toldIntents;

        // How long an action's work may take before the host answers (background work can go on).
        private static readonly TimeSpan s_actionTimeout = TimeSpan.FromSeconds(30);

        // The command ended in " &": it is answered once another activity shows, while the work it started goes on.
        private static bool s_atOnce;

        // The app's assembly: the one in the program's folder that is built on the Android stand-in
        // and holds the [Application] class, as a device finds it from the installed package.
        public static Assembly FindAppAssembly()
        {
            foreach (string lFile in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f))
            {
                if (ReferencesAndroid(lFile))
                {
                    Assembly lAssembly = Assembly.Load(AssemblyName.GetAssemblyName(lFile));
                    if (lAssembly.GetTypes().Any(t => t.IsDefined(typeof(ApplicationAttribute), false)))
                    {
                        return lAssembly;
                    }
                }
            }
            throw new InvalidOperationException("No assembly with an [Application] class in " + AppContext.BaseDirectory);
        }

        // Starts the app with its data (database, settings, files) in dataFolder (null: beside the
        // program) and waits until the start's work is done.
        public static void Start(string dataFolder)
        {
            if (dataFolder != null)
            {
                ActivityThread.DataFolder = dataFolder;
            }
            Assembly lApp = FindAppAssembly();
            ActivityThread.Start(ActivityThread.FindApplicationType(lApp), ActivityThread.FindLauncherActivity(lApp));
            ActivityThread.WaitForIdle(s_actionTimeout);
        }

        // One typed command; the answer is what the user learns from it.
        public static string Execute(string commandLine)
        {
            string lLine = commandLine.Trim();
            s_atOnce = lLine.EndsWith(" &");
            string[] lParts = (s_atOnce ? lLine.Substring(0, lLine.Length - 2) : lLine).Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string lArgument = lParts.Length > 1 ? lParts[1].Trim() : "";
            switch (lParts.FirstOrDefault())
            {
                case "screen":
                    return Screen();
                case "tap":
                    return Act(() => ActivityThread.Tap(ViewOrFail(lArgument)) ? "tapped " + lArgument : lArgument + " takes no taps");
                case "swipe":
                    string[] lIdAndSide = lArgument.Split(' ');
                    int lSide = lIdAndSide.Last() == "right" ? AndroidX.RecyclerView.Widget.ItemTouchHelper.Right : AndroidX.RecyclerView.Widget.ItemTouchHelper.Left;
                    string lTarget = lIdAndSide.Last() == "right" || lIdAndSide.Last() == "left" ? lArgument.Substring(0, lArgument.LastIndexOf(' ')) : lArgument;
                    return Act(() => ActivityThread.Swipe(ViewOrFail(lTarget), lSide) ? "swiped " + lArgument : lTarget + " takes no swipes");
                case "call":
                    string[] lCallAndArgument = lArgument.Split(' ', 2);
                    string[] lObjectAndMethod = lCallAndArgument[0].Split('.', 2);
                    return Act(() => lObjectAndMethod.Length == 2 && ActivityThread.CallFromPage(lObjectAndMethod[0], lObjectAndMethod[1], lCallAndArgument.Length > 1 ? lCallAndArgument[1] : "")
                        ? "called " + lCallAndArgument[0] : "no page offers " + lCallAndArgument[0]);
                case "type":
                    // The field: an id, or "its text" (a quoted target may hold spaces; "" is an empty field).
                    int lEnd = lArgument.StartsWith("\"") ? lArgument.IndexOf('"', 1) + 1 : 0;
                    string[] lIdAndText = lEnd > 1 ? new[] { lArgument.Substring(0, lEnd), lArgument.Substring(lEnd).Trim() } : lArgument.Split(' ', 2);
                    return Act(() =>
                    {
                        ActivityThread.Type(ViewOrFail(lIdAndText[0], true), lIdAndText.Length > 1 ? lIdAndText[1] : "");
                        return "typed into " + lIdAndText[0];
                    });
                case "press":
                    return Act(() => Press(lArgument));
                case "menu":
                    return Act(() => ActivityThread.SelectMenuItem(MenuItemOrFail(lArgument).ItemId) ? "chose " + lArgument : "nothing handled " + lArgument);
                case "back":
                    return Act(() =>
                    {
                        ActivityThread.PressBack();
                        return "pressed back";
                    });
                case "home":
                    return Act(() =>
                    {
                        ActivityThread.PressHome();
                        return "pressed home";
                    });
                case "launcher":
                    return Act(() =>
                    {
                        ActivityThread.PressLauncherIcon();
                        return "tapped the launcher icon";
                    });
                case "notification":
                    return Act(() => ActivityThread.TapNotification(int.TryParse(lArgument, out int lId) ? lId : -1) ? "tapped notification " + lArgument : "no notification " + lArgument);
                case "push":
                    // A push notification tapped: its data, name=value pairs, as the launcher activity's extras.
                    return Act(() =>
                    {
                        ActivityThread.OpenPush(lArgument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Select(p => new KeyValuePair<string, string>(p[0], p.Length > 1 ? p[1] : "")));
                        return "opened the push " + lArgument;
                    });
                case "wait":
                    // "wait N": N seconds pass (the app's timers run on), then its work settles as after an action; "wait": until its work is done (up to a minute).
                    bool lTimed = double.TryParse(lArgument, out double lSeconds);
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(lTimed ? lSeconds : 0));
                    return ActivityThread.WaitForIdle(lTimed ? s_actionTimeout : TimeSpan.FromSeconds(60)) ? "idle" : "still busy";
                default:
                    return "commands: " + Commands;
            }
        }

        // The current screen: the activity, its shown views (id, type, text or hint; a toolbar's title, a web view's page, an image), the menu items
        // that can be chosen, an open dialog, the notifications posted, and the toasts shown and other apps started since the last look
        // ("home screen" in place of the activity while the app is in the background).
        public static string Screen()
        {
            return ActivityThread.Run(() =>
            {
                StringBuilder lText = new StringBuilder();
                Activity lActivity = ActivityThread.CurrentActivity;
                lText.AppendLine(lActivity == null ? (ActivityThread.AtHome ? "home screen" : "no activity") : "activity " + lActivity.GetType().FullName + " " + Quote(lActivity.Title));
                foreach (KeyValuePair<string, View> lEntry in ShownViews())
                {
                    TextView lTextView = lEntry.Value as TextView;
                    string lImage = ImageName(lEntry.Value);
                    string lPage = PageText(lEntry.Value as Android.Webkit.WebView);
                    if (lEntry.Key == null && string.IsNullOrEmpty(lTextView?.Text) && lImage == null && lPage == null && !(lEntry.Value is EditText))
                    {
                        continue;
                    }
                    lText.Append("  " + lEntry.Value.GetType().Name + " " + (lEntry.Key ?? "-"));
                    lText.Append(lPage != null ? " page " + Quote(lPage) : "");
                    string lTitle = (lEntry.Value as AndroidX.AppCompat.Widget.Toolbar)?.Title;
                    lText.Append(string.IsNullOrEmpty(lTitle) ? "" : " " + Quote(lTitle));
                    if (lTextView != null && (lImage == null || !string.IsNullOrEmpty(lTextView.Text)))
                    {
                        lText.Append(string.IsNullOrEmpty(lTextView.Text) && !string.IsNullOrEmpty(lTextView.Hint) ? " hint " + Quote(lTextView.Hint) : " " + Quote(lTextView.Text));
                    }
                    lText.Append(lImage != null ? " image " + Quote(lImage) : "");
                    lText.Append(lEntry.Value is NumberPicker lPicker ? " " + Quote(lPicker.DisplayedValues?[lPicker.Value - lPicker.MinValue] ?? lPicker.Value.ToString()) : "");
                    lText.Append(lEntry.Value is SeekBar lSeekBar ? " " + Quote(lSeekBar.Progress + " of " + lSeekBar.Max) : "");
                    lText.Append(lEntry.Value is CompoundButton lCheckable && lCheckable.Checked ? " checked" : "");
                    lText.AppendLine(lEntry.Value.Enabled ? "" : " disabled");
                }
                foreach (IMenuItem lItem in ActivityThread.MenuItems())
                {
                    lText.AppendLine("  menu " + MenuItemName(lItem) + " " + Quote(((MenuItem)lItem).Title));
                }
                Dialog lDialog = ActivityThread.ShownDialog;
                if (lDialog != null)
                {
                    lText.AppendLine("dialog " + Quote(lDialog.Title) + " " + Quote(lDialog.Message));
                    foreach (KeyValuePair<int, string> lButton in lDialog.Buttons)
                    {
                        lText.AppendLine("  button " + ButtonName(lButton.Key) + " " + Quote(lButton.Value));
                    }
                    for (int i = 0; lDialog.Items != null && i < lDialog.Items.Length; i++)
                    {
                        lText.AppendLine("  item " + i + " " + Quote(lDialog.Items[i]));
                    }
                }
                foreach (KeyValuePair<int, Notification> lNotification in ActivityThread.Notifications)
                {
                    lText.AppendLine("notification " + lNotification.Key + " " + Quote(lNotification.Value.Title) + " " + Quote(lNotification.Value.Text));
                }
                foreach (Toast lToast in ActivityThread.TakeToasts())
                {
                    lText.AppendLine("toast " + Quote(lToast.Text));
                }
                IReadOnlyList<Android.Content.Intent> lIntents = ActivityThread.ExternalIntents;
                for (; s_toldIntents < lIntents.Count; s_toldIntents++)
                {
                    lText.AppendLine("intent " + lIntents[s_toldIntents].Action + " " + Quote(lIntents[s_toldIntents].DataString) + " " + Quote(lIntents[s_toldIntents].Type));
                }
                return lText.ToString().TrimEnd();
            });
        }

        // Runs a user's action and waits for the work it starts; a failure is told, as a crash would be.
        private static string Act(Func<string> action)
        {
            Activity lShown = ActivityThread.CurrentActivity;
            string lAnswer;
            try
            {
                lAnswer = action();
            }
            catch (NotOnScreenException ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return "failed: " + ex;
            }
            bool lDone = s_atOnce ? System.Threading.SpinWait.SpinUntil(() => ActivityThread.CurrentActivity != lShown, s_actionTimeout) : ActivityThread.WaitForIdle(s_actionTimeout);
            return lDone ? lAnswer : lAnswer + " (still busy)";
        }

        private static string Press(string button)
        {
            Dialog lDialog = ActivityThread.ShownDialog ?? throw new NotOnScreenException("no dialog is open");
            int lWhich = ActivityThread.Run(() =>
            {
                KeyValuePair<int, string> lButton = lDialog.Buttons.FirstOrDefault(b => ButtonName(b.Key) == button || string.Equals(b.Value, button, StringComparison.OrdinalIgnoreCase));
                if (lButton.Value != null)
                {
                    return lButton.Key;
                }
                int lItem = lDialog.Items == null ? -1 : int.TryParse(button, out int lNumber) ? lNumber : Array.FindIndex(lDialog.Items, i => string.Equals(i, button, StringComparison.OrdinalIgnoreCase));
                return lItem >= 0 && lItem < lDialog.Items.Length ? lItem : throw new NotOnScreenException("the dialog has no button or item " + button);
            });
            ActivityThread.Run(() => lDialog.Press(lWhich));
            return "pressed " + button;
        }

        // The shown views of the current activity by their id names (a number picker or seek bar made
        // without an id by its type); a repeated name (a list's rows) is named id#2, id#3 ... after its first view.
        private static List<KeyValuePair<string, View>> ShownViews()
        {
            return ActivityThread.Run(() =>
            {
                List<KeyValuePair<string, View>> lViews = new List<KeyValuePair<string, View>>();
                Dictionary<string, int> lCounts = new Dictionary<string, int>();
                foreach (View lView in ActivityThread.CurrentActivity?.Window.Decor.ShownDescendants() ?? Enumerable.Empty<View>())
                {
                    string lName = IdName(lView.Id) ?? (lView is NumberPicker || lView is SeekBar ? lView.GetType().Name : null);
                    if (lName != null)
                    {
                        lCounts[lName] = lCounts.TryGetValue(lName, out int lCount) ? lCount + 1 : 1;
                        lName = lCounts[lName] > 1 ? lName + "#" + lCounts[lName] : lName;
                    }
                    lViews.Add(new KeyValuePair<string, View>(lName, lView));
                }
                return lViews;
            });
        }

        // A view by its id name, or "text": the first shown view (field) with that text (as the screen quotes it) or image.
        private static View ViewOrFail(string name, bool isField = false)
        {
            string lText = name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\"") ? name.Substring(1, name.Length - 2) : null;
            return ShownViews().Where(v => !isField || lText == null || v.Value is EditText)
                .FirstOrDefault(v => lText == null ? v.Key == name : ActivityThread.Run(() => (v.Value as TextView)?.Text?.Replace("\n", "\\n") == lText || ImageName(v.Value) == lText)).Value
                ?? throw new NotOnScreenException("no shown view " + name);
        }

        // What a web view shows: the text of the page it was given, or the address it loaded (null for none).
        private static string PageText(Android.Webkit.WebView view)
        {
            if (view?.Url == null || !view.Url.StartsWith("data:"))
            {
                return view?.Url;
            }
            string lHtml = view.Url.Substring(view.Url.IndexOf(',') + 1);
            lHtml = System.Text.RegularExpressions.Regex.Replace(lHtml, "<(script|style)[^>]*>.*?</\\1>|<[^>]*>", " ", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(lHtml), "\\s+", " ").Trim();
        }

        // The name of the image file an image view, or a button in place of text, shows (null for none).
        private static string ImageName(View view)
        {
            return (((view as CompoundButton)?.ButtonDrawable ?? (view as ImageView)?.Drawable ?? (view as ImageButton)?.Background) as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap?.Name;
        }

        private static IMenuItem MenuItemOrFail(string name)
        {
            return ActivityThread.MenuItems().FirstOrDefault(i => MenuItemName(i) == name || string.Equals(((MenuItem)i).Title, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new NotOnScreenException("no menu item " + name);
        }

        // "loginForm_BtnLogin" for the app's ids, "android:Home" for the platform's, null for none (a
        // small number such as a menu item's is no id, though it may be a styleable's index).
        private static string IdName(int id)
        {
            string lName = ActivityThread.ResourceName(id);
            return lName != null && lName.Contains("Id/") ? lName.Replace("Id/", "") : null;
        }

        private static string MenuItemName(IMenuItem item)
        {
            return IdName(item.ItemId) ?? item.ItemId.ToString();
        }

        private static string ButtonName(int which)
        {
            return which == Dialog.ButtonPositive ? "positive" : which == Dialog.ButtonNegative ? "negative" : "neutral";
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
        }

        // True when the file is a .NET assembly built against the Android stand-in.
        private static bool ReferencesAndroid(string file)
        {
            using (PEReader lReader = new PEReader(File.OpenRead(file)))
            {
                if (!lReader.HasMetadata)
                {
                    return false;
                }
                MetadataReader lMetadata = lReader.GetMetadataReader();
                return lMetadata.IsAssembly && lMetadata.AssemblyReferences.Any(r => lMetadata.GetString(lMetadata.GetAssemblyReference(r).Name) == "Android");
            }
        }

        // A command names what the screen does not show: told to the user, not a crash.
        private sealed class NotOnScreenException : Exception
        {
            public NotOnScreenException(string message) : base(message)
            {
            }
        }
    }
}

// Stand-in for a phone running the app (not real Android): one main thread, the screen as text, touch and camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Android.Emulator
{
    public class Phone : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();

        public static Phone Start(Type activity)
        {
            var phone = new Phone();
            SetSynchronizationContext(phone);
            Device.MainThread = phone;
            PageDialog.Open.Clear();
            ((Activity)Activator.CreateInstance(activity)).Create(null);
            phone.Drain();
            return phone;
        }

        /// <summary>
        /// Queues the callback for Pump to run on the thread that pumps the phone, where the base
        /// SynchronizationContext.Post would run it on the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue(() => d(state));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Returns this same instance, where the base SynchronizationContext returns a new one.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Pump(Func<bool> until, int timeoutMs)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                Action item;
                while ((item = Next()) != null)
                {
                    item();
                }
                if (until())
                {
                    return;
                }
                if (timeoutMs >= 0 && Environment.TickCount64 >= end)
                {
                    throw new TimeoutException("Timed out; the screen shows:\n" + Screen());
                }
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        Monitor.Wait(queue, 20);
                    }
                }
            }
        }

        public string WaitFor(string textOnScreen, int timeoutMs = 10000)
        {
            Pump(() => Screen().Contains(textOnScreen), timeoutMs);
            return Screen();
        }

        public string Screen()
        {
            var text = new StringBuilder();
            var box = "";
            foreach (var e in Elements())
            {
                var line = e switch
                {
                    Page p when !string.IsNullOrEmpty(p.Title) => "== " + p.Title + " ==",
                    Label l => Text(l),
                    Button b => "[ " + b.Text + " ]",
                    TextEdit t => t.LabelText + ": [" + (t is PasswordEdit ? new string('*', t.Text?.Length ?? 0) : t.Text) + "]"
                        + (t.HasError ? "  ! " + t.ErrorText : ""),
                    Entry t => t.Placeholder + ": [" + t.Text + "]",
                    ZXingBarcodeImageView q => "QR code: " + q.BarcodeValue,
                    ZXingScannerView s => s.IsScanning ? "(camera: scanning)" : "(camera: off)",
                    ActivityIndicator a when a.IsRunning => "(loading...)",
                    _ => null
                };
                if (e is CheckBox c)
                {
                    box += c.IsChecked ? "[x] " : "[ ] ";
                }
                else if (!string.IsNullOrEmpty(line))
                {
                    text.AppendLine(box + line);
                    box = "";
                }
            }
            List<PageDialog> dialogs;
            lock (PageDialog.Open)
            {
                dialogs = PageDialog.Open.ToList();
            }
            foreach (var d in dialogs)
            {
                text.AppendLine("-- " + d.Title + " --").AppendLine(d.Message);
                text.AppendLine((d.IsPrompt ? "answer: [...] " : "") + (d.Accept == null ? "" : "[ " + d.Accept + " ] ") + "[ " + d.Cancel + " ]");
            }
            return text.Append(box).ToString();
        }

        public void Tap(string text)
        {
            var elements = Modal();
            var taps = new List<(string, Action)>();
            for (var i = 0; i < elements.Count; i++)
            {
                if (elements[i] is Button b && b.IsEnabled)
                {
                    taps.Add((b.Text, b.SendClicked));
                }
                else if (elements[i] is Label l)
                {
                    var tappers = l.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (tappers.Count > 0)
                    {
                        taps.Add((Text(l), () => tappers.ForEach(r => r.SendTapped(l))));
                    }
                    else if (i > 0 && elements[i - 1] is CheckBox c)
                    {
                        taps.Add((Text(l), () => c.IsChecked = !c.IsChecked));
                    }
                }
            }
            Find(text, taps)();
            Drain();
        }

        public void Type(string label, string text)
        {
            var inputs = Modal().Select<Element, (string, Action)>(e => e switch
            {
                TextEdit t when !t.IsReadOnly => (t.LabelText, () => t.Text = text),
                Entry t => (t.Placeholder, () => t.Text = text),
                _ => (null, null)
            });
            Find(label, inputs.Where(i => i.Item1 != null))();
            Drain();
        }

        public void Scan(string text)
        {
            var scanner = Modal().OfType<ZXingScannerView>().FirstOrDefault(s => s.IsScanning)
                ?? throw new InvalidOperationException("The camera is not scanning");
            Task.Run(() => scanner.RaiseScanResult(new Result(text, null, null, BarcodeFormat.QR_CODE))).Wait();
            Drain();
        }

        public void Back()
        {
            if (PageDialog.Open.Count > 0)
            {
                PageDialog.Open.Last().Answer(false);
            }
            else
            {
                Application.Current.MainPage.SendBackButtonPressed();
            }
            Drain();
        }

        public void Answer(bool accept, string text = null)
        {
            var dialog = PageDialog.Open.LastOrDefault() ?? throw new InvalidOperationException("No alert is open");
            dialog.Answer(accept, text);
            Drain();
        }

        void Drain()
        {
            Pump(() => true, 0);
        }

        Action Next()
        {
            lock (queue)
            {
                return queue.Count > 0 ? queue.Dequeue() : null;
            }
        }

        List<Element> Modal()
        {
            if (PageDialog.Open.Count > 0)
            {
                throw new InvalidOperationException("Answer the open alert first");
            }
            return Elements();
        }

        static List<Element> Elements()
        {
            var list = new List<Element>();
            Walk(Application.Current, list);
            return list;
        }

        static void Walk(Element e, List<Element> list)
        {
            if (e == null || e is VisualElement v && !v.IsVisible)
            {
                return;
            }
            list.Add(e);
            foreach (var child in e.ChildElements)
            {
                Walk(child, list);
            }
        }

        static string Text(Label l)
        {
            return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
        }

        static Action Find(string name, IEnumerable<(string Name, Action Act)> items)
        {
            var found = items.FirstOrDefault(i => string.Equals(i.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));
            found = found.Act != null ? found : items.FirstOrDefault(i => i.Name?.Contains(name, StringComparison.OrdinalIgnoreCase) == true);
            return found.Act ?? throw new InvalidOperationException("No '" + name + "' on the screen");
        }
    }
}

// Stand-in for the phone's screen and touch: prints the page on top and takes taps from
// standard input (README: "Start").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MediaManager;
using MediaManager.Forms;
using Xamarin.Forms;

namespace MeldeVio
{
    public static class Program
    {
        private static readonly List<Action> actions = new List<Action>();

        public static void Main()
        {
            Phone.Start();
            while (true)
            {
                Device.InvokeOnMainThreadAsync(Draw).Wait();
                Console.Write("> ");
                var line = Console.ReadLine()?.Trim();
                if (line == null || line == "quit")
                {
                    return;
                }
                Device.InvokeOnMainThreadAsync(() => Act(line)).Wait();
                // Lets what the line started (a download, a page's start) settle.
                Thread.Sleep(1200);
            }
        }

        private static void Act(string line)
        {
            if (line == "back")
            {
                Phone.Back();
            }
            else if (int.TryParse(line, out int number) && number >= 1 && number <= actions.Count)
            {
                actions[number - 1]();
            }
            else if (line.Length > 0)
            {
                Console.WriteLine("a number, back, quit, or an empty line to draw again");
            }
        }

        private static void Draw()
        {
            actions.Clear();
            var page = Phone.Top;
            Console.WriteLine();
            Console.WriteLine($"== {page.Title} == back button {Asked(Phone.Localize.BackButtonAsked)}, full screen {Asked(Phone.Localize.FullscreenAsked)}");
            var media = CrossMediaManager.Current;
            if (media.Item != null)
            {
                // The platform's media notification.
                Console.WriteLine($"media: {media.Item.Title} ({media.Item.Artist}) {Playing(media)}");
            }
            foreach (var item in page.ToolbarItems)
            {
                Console.WriteLine($"[{Offer(((IMenuItemController)item).Activate)}] toolbar item {item.Text ?? Address(item.IconImageSource)}");
            }
            Walk(page, 0);
        }

        private static string Asked(bool asked) => asked ? "asked" : "not asked";

        private static string Playing(MediaManagerImplementation player) => player.IsPlaying ? "playing" : "stopped";

        /// <summary>
        /// Prints the visible views below the element in tree order and numbers what can be acted on.
        /// </summary>
        private static void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var indent = new string(' ', depth * 2);
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                Console.WriteLine($"{indent}[{Offer(() => tap.SendTapped((View)element))}] tap {element.GetType().Name}");
            }
            // Only labels, images, video, refresh views and selectable lists are printed or
            // offered. Other views, such as a Button, show only their children and can't be
            // pressed here, unlike on a phone.
            switch (element)
            {
                case Label label:
                    Console.WriteLine($"{indent}label {label.Text}");
                    break;
                case Image image:
                    Console.WriteLine($"{indent}image {Address(image.Source)}");
                    break;
                case VideoView:
                    var player = CrossMediaManager.Current;
                    Console.WriteLine($"{indent}video {player.Item?.Title} {player.Item?.MediaUri} {Playing(player)}");
                    break;
                case RefreshView refresh:
                    // A pull is imitated by setting IsRefreshing directly; no swipe gesture is
                    // involved.
                    Console.WriteLine($"{indent}[{Offer(() => refresh.IsRefreshing = true)}] pull to refresh");
                    break;
                case SelectableItemsView items:
                    foreach (var item in items.ItemsSource ?? new object[0])
                    {
                        Console.WriteLine($"{indent}[{Offer(() => items.SelectedItem = item)}] item");
                        var view = (View)items.ItemTemplate.CreateContent();
                        view.BindingContext = item;
                        Walk(view, depth + 1);
                    }
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth + 1);
            }
        }

        private static int Offer(Action action)
        {
            actions.Add(action);
            return actions.Count;
        }

        private static string Address(ImageSource source)
        {
            return (source as UriImageSource)?.Uri.ToString() ?? (source as FileImageSource)?.File ?? "(none)";
        }
    }
}

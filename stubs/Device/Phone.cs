// The phone's screen and touch: starts the app on the headless platform, shows what the page holds
// and carries out the typed commands (see README) on the app's own views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Device
{
    public sealed class Phone
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly List<object> dialogs = new List<object>();
        /// <summary>
        /// This holds one map per list, from item to row. A row is built the first time its list is
        /// enumerated, is never recycled, and is kept while its item lives.
        /// </summary>
        private readonly ConditionalWeakTable<Element, Dictionary<object, Element>> rows = new ConditionalWeakTable<Element, Dictionary<object, Element>>();
        private Page shown;
        private bool flyoutOpen { get => Shell?.FlyoutIsPresented == true; set => Shell.FlyoutIsPresented = value; }
        private Element flyoutHeader;
        private readonly Dictionary<Element, Element> flyoutRows = new Dictionary<Element, Element>();
        private readonly ConditionalWeakTable<VisualElement, object> hooked = new ConditionalWeakTable<VisualElement, object>();
        private VisualElement focused;

        public App App { get; private set; }
        public Shell Shell => App.MainPage as Shell;
        public Page Page => shown;
        public object Dialog => dialogs.FirstOrDefault();

        /// <summary>What the head does on launch: its services, the app, its start event.</summary>
        public static Phone Start()
        {
            PlatformServices.Register();
            var phone = new Phone();
            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (_, a) => phone.dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (_, a) => phone.dialogs.Add(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(phone, Page.PromptSignalName, (_, a) => phone.dialogs.Add(a));
            phone.App = new App(new Keyboard());
            Enable(phone.App.MainPage);
            Call(phone.App, "SendStart");
            phone.Settle();
            return phone;
        }

        /// <summary>Runs the app's queued work until it is quiet, and shows the page on top.</summary>
        public void Settle()
        {
            for (var i = 0; i < 20; i++)
            {
                Platform.Loop.Settle(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(30));
                if (App.MainPage is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    Enable(content.GetOrCreateContent());
                var top = (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? TopPage();
                if (top == null)
                    continue;
                Hook(top);
                if (top == shown)
                    return;
                if (shown != null && !(top is Rg.Plugins.Popup.Pages.PopupPage))
                    ((IPageController)shown).SendDisappearing();
                if (shown != null && flyoutOpen)
                    flyoutOpen = false;
                shown = top;
                Enable(top);
                ((IPageController)top).SendAppearing();
            }
        }

        private Page TopPage()
        {
            if (!(App.MainPage is Shell shell))
                return App.MainPage;
            if (shell.Navigation.ModalStack.Count > 0)
                return shell.Navigation.ModalStack.Last();
            var section = shell.CurrentItem?.CurrentItem;
            return section?.Stack.LastOrDefault() ?? ((IShellContentController)section?.CurrentItem)?.Page;
        }

        private static void Enable(Page page)
        {
            if (page != null)
                typeof(VisualElement).GetProperty("IsPlatformEnabled", AnyInstance).SetValue(page, true);
        }

        /// <summary>The renderer's part for the views on the page, hidden ones too: focus requests, and an items view's ScrollTo.</summary>
        private void Hook(Page page)
        {
            foreach (var element in Roots(page).SelectMany(root => Visible(root).Concat(Descendants(root))).OfType<VisualElement>())
            {
                if (hooked.TryGetValue(element, out _))
                    continue;
                hooked.Add(element, null);
                element.FocusChangeRequested += (_, e) => e.Result = Focus(element, e.Focus) != null;
                if (element is ItemsView items)
                    items.ScrollToRequested += (_, e) =>
                    {
                        // Nothing is scrolled. The first, centre and last visible indexes are all
                        // reported as the target index, whereas a device reports the range of rows
                        // actually on screen. An item that is not in ItemsSource gives -1.
                        var index = e.Mode == ScrollToMode.Position ? e.Index : ((IEnumerable)items.GetType().GetProperty("ItemsSource").GetValue(items)).Cast<object>().ToList().IndexOf(e.Item);
                        if (items is CarouselView carousel)
                            carousel.Position = index;
                        items.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = index, CenterItemIndex = index, LastVisibleItemIndex = index });
                    };
            }
        }

        /// <summary>Gives the view focus, or takes it away, raising Focused and Unfocused as the platform does.</summary>
        private object Focus(object target, bool focus)
        {
            if (!(target is VisualElement element) || element.IsFocused == focus)
                return target;
            if (focus && focused != null && focused != element)
                Focus(focused, false);
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
            if (focus)
                focused = element;
            else if (focused == element)
                focused = null;
            return target;
        }

        private static object Call(object target, string method, params object[] args)
        {
            var info = target.GetType().GetMethods(AnyInstance).First(m => m.Name == method && m.GetParameters().Length == args.Length);
            return info.Invoke(target, args);
        }

        /// <summary>Carries out one typed command and returns what it printed and what the screen shows.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1] : "";
            string Rest(out string first)
            {
                var quoted = arg.StartsWith("\"") ? arg.IndexOf('"', 1) : -1;
                var p = quoted > 0 ? new[] { arg.Substring(1, quoted - 1), arg.Substring(quoted + 1).TrimStart() } : arg.Split(' ', 2);
                first = p[0];
                return p.Length > 1 ? p[1] : "";
            }
            string text;
            string[] at;
            switch (parts[0])
            {
                case "show": return Show();
                case "tap": Tap(Find(arg), false); break;
                case "longpress": Tap(Find(arg), true); break;
                case "tapitem": text = Rest(out var list); TapRow(Find(list), int.Parse(text), false); break;
                case "longpressitem": text = Rest(out list); TapRow(Find(list), int.Parse(text), true); break;
                case "tapin": text = Rest(out list); at = text.Split(' ', 2); Tap(Visible(Rows((Element)Find(list)).ElementAt(int.Parse(at[0]))).First(e => Label(e) == at[1]), false); break;
                case "type": text = Rest(out var name); TypeInto(Focus(Under(Find(name), e => e is InputView), true), text); break;
                case "write": text = Rest(out name); ((InputView)Focus(Under(Find(name), e => e is InputView), true)).Text = text; break;
                case "toggle": Tap(Find(arg), false); break;
                case "pick": text = Rest(out name); Pick(Find(name), text); break;
                case "pickin": text = Rest(out list); at = text.Split(' ', 2); Pick(Visible(Rows((Element)Find(list)).ElementAt(int.Parse(at[0]))).First(e => e is Picker || e.GetType().GetProperty("SelectedItem") != null), at[1]); break;
                case "date": text = Rest(out name); SetDate(Under(Find(name), e => e is DatePicker), DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "answer": Answer(arg); break;
                case "back": Back(); break;
                case "flyout":
                    if (Shell.GetFlyoutBehavior(Page) == FlyoutBehavior.Disabled || Shell.FlyoutBehavior == FlyoutBehavior.Disabled)
                        throw new ArgumentException("the page has no flyout");
                    flyoutOpen = true;
                    if (flyoutHeader == null && (Shell.FlyoutHeader as Element ?? Shell.FlyoutHeaderTemplate?.CreateContent() as Element) is Element header)
                        flyoutHeader = Attach(header, Shell);
                    break;
                case "go": _ = Shell.GoToAsync(arg); break;
                case "scan": Scan(arg); break;
                case "file": Xamarin.Essentials.FilePicker.NextPick = arg; break;
                case "sleep": Call(App, "SendSleep"); break;
                case "resume": Call(App, "SendResume"); break;
                default: throw new ArgumentException("unknown command: " + parts[0]);
            }
            Settle();
            return Show();
        }

        // ---------------------------------------------------------------- what the screen shows

        public string Show()
        {
            var screen = new StringBuilder();
            if (flyoutOpen)
            {
                screen.AppendLine("== flyout");
                if (flyoutHeader != null)
                    Print(flyoutHeader, screen, Names(flyoutHeader));
                foreach (var row in FlyoutRows())
                    screen.AppendLine("  " + row.Text);
                return screen.ToString();
            }
            var page = Page;
            screen.AppendLine($"== {page.GetType().Name}: {page.Title}");
            var tabs = Shell?.CurrentItem?.Items;
            if (tabs?.Count > 1 && Shell.GetTabBarIsVisible(page) && !(page is Rg.Plugins.Popup.Pages.PopupPage))
                screen.AppendLine("tabs: " + string.Join(" | ", tabs.Where(t => t.IsVisible).Select(t => t == Shell.CurrentItem.CurrentItem ? "*" + t.Title : t.Title)));
            if (page.ToolbarItems.Count > 0)
                screen.AppendLine("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
            foreach (var root in Roots(page))
                Print(root, screen, Names(page));
            foreach (var dialog in dialogs.Take(1))
                screen.AppendLine(dialog switch
                {
                    AlertArguments a => $"[alert] {a.Title}: {a.Message} ({string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(b => b != null))})",
                    ActionSheetArguments s => $"[actions] {s.Title}: {string.Join(" / ", new[] { s.Destruction }.Concat(s.Buttons).Append(s.Cancel).Where(b => b != null))}",
                    PromptArguments p => $"[prompt] {p.Title}: {p.Message} '{p.InitialValue}' ({p.Accept} / {p.Cancel})",
                    _ => ""
                });
            return screen.ToString();
        }

        private static IEnumerable<Element> Roots(Page page)
        {
            if (Shell.GetTitleView(page) is View title)
                yield return title;
            yield return page;
        }

        private void Print(Element element, StringBuilder screen, Dictionary<Element, string> names, string prefix = "")
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var text = Describe(element);
            if (text != null)
                screen.AppendLine(prefix + (names.TryGetValue(element, out var name) ? name + ": " : "") + text + (element == focused && focused.IsFocused ? " (focused)" : ""));
            if (IsList(element))
            {
                var index = 0;
                foreach (var row in Rows(element))
                {
                    var line = new StringBuilder();
                    Print(row, line, Names(row));
                    screen.AppendLine($"{prefix}{(names.TryGetValue(element, out var list) ? list : "list")}[{index++}]: {line.ToString().Trim().Replace(Environment.NewLine, " | ")}");
                }
                if (index == 0 && EmptyView(element) is View empty)
                    Print(empty, screen, names, prefix);
                return;
            }
            foreach (var child in Children(element))
                Print(child, screen, names, prefix);
        }

        private static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren.ToList();

        private static string Describe(Element element)
        {
            string Prop(string name) => Convert.ToString(element.GetType().GetProperty(name)?.GetValue(element), CultureInfo.InvariantCulture);
            switch (element)
            {
                case Label label: return string.IsNullOrEmpty(label.Text ?? label.FormattedText?.ToString()) ? null : label.Text ?? label.FormattedText.ToString();
                case Button _:
                case ImageButton _: return $"[{Label(element)}]";
                case InputView input: return $"<{(input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder}> '{input.Text}'";
                case Switch toggle: return toggle.IsToggled ? "(on)" : "(off)";
                case CheckBox check: return check.IsChecked ? "[x]" : "[ ]";
                case RadioButton radio: return (radio.IsChecked ? "(•) " : "( ) ") + radio.Content;
                case Picker picker: return $"{picker.Title}: {picker.SelectedItem}";
                case DatePicker date: return date.GetType().GetProperty("NullableDate") is { } nullable && nullable.GetValue(date) == null ? $"<{Label(date)}>" : date.Date.ToString("yyyy-MM-dd");
                case ActivityIndicator busy: return busy.IsRunning ? "(busy)" : null;
                case ZXing.Net.Mobile.Forms.ZXingScannerView camera: return camera.IsScanning ? "(camera scanning)" : "(camera)";
            }
            if (element.GetType().Namespace?.StartsWith("Xamarin.Forms") == true)
                return null;
            var described = new[] { "Text", "Hint", "Value", "SelectedItem" }.Select(p => Prop(p)).Where(v => !string.IsNullOrEmpty(v)).ToList();
            return described.Count > 0 ? string.Join(" ", described) : null;
        }

        /// <summary>The x:Name of each named element: the name scopes of the page and its rows, and the fields the page's code fills.</summary>
        private static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            foreach (var element in Enumerable.Prepend(Descendants(root), root))
                if (NameScope.GetNameScope(element) is NameScope scope && typeof(NameScope).GetField("_names", AnyInstance)?.GetValue(scope) is IDictionary scoped)
                    foreach (DictionaryEntry entry in scoped)
                        if (entry.Value is Element named)
                            names.TryAdd(named, (string)entry.Key);
            for (var type = root.GetType(); type != typeof(Page) && type != typeof(object) && !(root is View); type = type.BaseType)
                foreach (var field in type.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (field.GetValue(root) is Element value && !(value is Page))
                        names.TryAdd(value, field.Name);
            return names;
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            Children(element).SelectMany(c => Enumerable.Prepend(Descendants(c), c));

        private static View EmptyView(Element list)
        {
            if (!(list is ItemsView items) || !(items.EmptyView is View empty))
                return null;
            if (empty.Parent == null)
                empty.Parent = list;
            return empty;
        }

        private static bool IsList(Element element) => element.GetType().GetProperty("ItemsSource")?.GetValue(element) != null && element.GetType().GetProperty("ItemTemplate") != null && !(element is Picker);

        /// <summary>A list's rows as its template makes them, one a item, kept while the item is.</summary>
        private IEnumerable<Element> Rows(Element list)
        {
            var made = rows.GetOrCreateValue(list);
            var template = list.GetType().GetProperty("ItemTemplate").GetValue(list) as DataTemplate;
            foreach (var item in (IEnumerable)list.GetType().GetProperty("ItemsSource").GetValue(list))
            {
                // Every item gets a row at once, however long the list. A device renderer, by
                // contrast, makes rows only for the items on screen. A row that has already been
                // made keeps its template even if ItemTemplate changes later.
                if (!made.TryGetValue(item, out var row))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                    var content = chosen?.CreateContent() ?? new Label { Text = item.ToString() };
                    row = content is ViewCell cell ? cell.View : (Element)content;
                    row.Parent = list;
                    row.BindingContext = item;
                    made[item] = row;
                }
                yield return row;
            }
        }

        // ---------------------------------------------------------------- finding and touching

        private IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in IsList(element) ? Rows(element).Concat(EmptyView(element) is View empty && !Rows(element).Any() ? new[] { empty } : new Element[0]) : Children(element))
                foreach (var inner in Visible(child))
                    yield return inner;
        }

        /// <summary>The view of that name on the screen; "NAME#N" is the Nth of them, counting from 1.</summary>
        private object Find(string name)
        {
            var nth = 1;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && name[hash - 1] != ' ' && int.TryParse(name.Substring(hash + 1), out nth))
                name = name.Substring(0, hash);
            else
                nth = 1;
            name = name.Trim('"');
            if (flyoutOpen)
            {
                foreach (var row in FlyoutRows())
                {
                    var inner = row.View == null ? null : Visible(row.View).FirstOrDefault(e => Label(e) == name);
                    if (row.Text == name || inner != null)
                        return (row.Item, inner);
                }
                var inHeader = flyoutHeader == null ? null : Visible(flyoutHeader).FirstOrDefault(e => Label(e) == name || Names(flyoutHeader).TryGetValue(e, out var n) && n == name);
                if (inHeader != null)
                    return inHeader;
            }
            if (!(Page is Rg.Plugins.Popup.Pages.PopupPage) && Shell.GetTabBarIsVisible(Page) && Shell?.CurrentItem?.Items.FirstOrDefault(t => t.Title == name && t.IsVisible && Shell.CurrentItem.Items.Count > 1) is ShellSection tab)
                return tab;
            var toolbar = Page.ToolbarItems.FirstOrDefault(t => t.Text == name);
            if (toolbar != null)
                return toolbar;
            var elements = Roots(Page).SelectMany(Visible).ToList();
            var names = Names(Page);
            return elements.Where(e => names.TryGetValue(e, out var n) && n == name)
                .Concat(elements.Where(e => Names(e).Any(n => n.Value == name && n.Key == e)))
                .Concat(elements.Where(e => Label(e) == name)).Distinct().Skip(nth - 1).FirstOrDefault()
                ?? (elements.OfType<Syncfusion.SfImageEditor.XForms.SfImageEditor>().FirstOrDefault() is { } editor ? (object)(editor, name) : null)
                ?? throw new ArgumentException("nothing on the screen is named " + name);
        }

        /// <summary>The view of the kind asked for under a label or hint, else the view itself.</summary>
        private object Under(object field, Func<Element, bool> kind) =>
            field is Element element && !kind(element) && (field is Label || field.GetType().GetProperty("Hint") != null) ? Roots(Page).SelectMany(Visible).SkipWhile(e => e != field).First(kind) : field;

        private static string Label(Element element) => element switch
        {
            DatePicker picker => picker.GetType().GetProperty("Placeholder")?.GetValue(picker) as string,
            Label label => label.Text,
            Button button when string.IsNullOrEmpty(button.Text) && button.ImageSource is FileImageSource image => image.File,
            ImageButton button when button.Source is FileImageSource image => image.File,
            Button button => button.Text,
            _ => (element.GetType().GetProperty("Text") ?? element.GetType().GetProperty("Hint"))?.GetValue(element) as string
        };

        private void Tap(object target, bool longPress)
        {
            switch (target)
            {
                case ShellItem item: flyoutOpen = false; Shell.CurrentItem = item; return;
                case ShellSection section when flyoutOpen: flyoutOpen = false; Shell.CurrentItem = (ShellItem)section.Parent; ((ShellItem)section.Parent).CurrentItem = section; return;
                case ShellSection section: ((ShellItem)section.Parent).CurrentItem = section; return;
                case ShellContent content: flyoutOpen = false; ((ShellSection)content.Parent).CurrentItem = content; Shell.CurrentItem = (ShellItem)content.Parent.Parent; return;
                case MenuItem menu: flyoutOpen = false; ((IMenuItemController)menu).Activate(); return;
                case ValueTuple<Syncfusion.SfImageEditor.XForms.SfImageEditor, string> tool: tool.Item1.SelectToolbarItem(tool.Item2); return;
                case ValueTuple<Element, Element> row:
                    for (var part = row.Item2; part != null && part != row.Item1; part = part.Parent)
                        if (Touch(part, longPress))
                            return;
                    foreach (var part in row.Item2 == null ? Enumerable.Empty<Element>() : Visible(flyoutRows[row.Item1]))
                        if (Touch(part, longPress))
                            return;
                    Tap(row.Item1, longPress);
                    return;
            }
            for (var element = (Element)target; element != null && !(element is Page); element = element.Parent)
                if (Touch(element, longPress))
                    return;
            throw new ArgumentException("it does not answer a touch");
        }

        /// <summary>Touches one element if it answers touches; false if it doesn't.</summary>
        private static bool Touch(Element element, bool longPress)
        {
            switch (element)
            {
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return true;
                case CheckBox check: check.IsChecked = !check.IsChecked; return true;
                case RadioButton radio: radio.IsChecked = true; return true;
                case Syncfusion.XForms.Buttons.SfRadioButton radio: radio.IsChecked = true; return true;
                case IButtonController button when !longPress: button.SendClicked(); return true;
            }
            var method = element.GetType().GetMethod(longPress ? "SendLongPressed" : element.GetType().GetMethod("SendTapped", Type.EmptyTypes) != null ? "SendTapped" : "SendClicked", Type.EmptyTypes);
            if (method != null)
            {
                method.Invoke(element, null);
                return true;
            }
            // On a plain tap, the first tap recognizer fires whatever its NumberOfTapsRequired, so
            // a double-tap recognizer answers a single tap here, unlike on a device. A long press
            // never fires a tap recognizer.
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == 1 || !longPress);
            if (tap == null || longPress)
                return false;
            Call(tap, "SendTapped", element);
            return true;
        }

        private void TapRow(object list, int index, bool longPress)
        {
            var element = (Element)list;
            var item = ((IEnumerable)element.GetType().GetProperty("ItemsSource").GetValue(element)).Cast<object>().ElementAt(index);
            var row = Rows(element).ElementAt(index);
            // A row tap lands on the shallowest visible view in the row that answers a touch,
            // searched level by level. A device instead uses the point that was touched. Only when
            // no view answers is the row itself selected or tapped.
            for (var level = new List<Element> { row }; level.Count > 0; level = level.SelectMany(Children).Where(e => !(e is VisualElement v) || v.IsVisible).ToList())
                foreach (var part in level)
                    if (Touch(part, longPress))
                        return;
            switch (element)
            {
                case CollectionView collection when collection.SelectionMode == SelectionMode.Multiple:
                    if (!collection.SelectedItems.Remove(item)) collection.SelectedItems.Add(item);
                    return;
                case CollectionView collection:
                    collection.SelectedItem = item;
                    return;
                case ListView listView:
                    Call(listView, "NotifyRowTapped", index, row.Parent as Cell);
                    return;
            }
            throw new ArgumentException("the row does not answer a touch");
        }

        private static void TypeInto(object target, string text)
        {
            switch (target)
            {
                case InputView input:
                    // The whole text goes in at once, so TextChanged is raised once rather than
                    // per keystroke as with a device keyboard. After that, return is always
                    // pressed for an Entry and the search button for a SearchBar; an Editor gets
                    // only the text.
                    input.Text = text;
                    if (input is Entry entry)
                        entry.SendCompleted();
                    else if (input is SearchBar search)
                        search.OnSearchButtonPressed();
                    return;
                default:
                    var value = target.GetType().GetProperty("Value");
                    value.SetValue(target, Convert.ChangeType(decimal.Parse(text, CultureInfo.InvariantCulture), Nullable.GetUnderlyingType(value.PropertyType) ?? value.PropertyType, CultureInfo.InvariantCulture));
                    target.GetType().GetMethod("SendCompleted")?.Invoke(target, null);
                    return;
            }
        }

        private static void Pick(object target, string text)
        {
            if (target is Picker picker)
            {
                var items = picker.ItemsSource?.Cast<object>().ToList() ?? picker.Items.Cast<object>().ToList();
                // A text that no item shows gives index -1, which clears the choice instead of
                // failing. On a device, a pick always lands on an existing item.
                picker.SelectedIndex = items.FindIndex(i => (picker.ItemDisplayBinding == null ? i.ToString() : Describe(i, picker.ItemDisplayBinding)) == text);
                return;
            }
            var source = ((IEnumerable)target.GetType().GetProperty("ItemsSource").GetValue(target)).Cast<object>();
            target.GetType().GetProperty("SelectedItem").SetValue(target, source.First(i => i.ToString() == text));
        }

        private static string Describe(object item, BindingBase binding)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Xamarin.Forms.Label.TextProperty, binding);
            return probe.Text;
        }

        private static void SetDate(object target, DateTime date)
        {
            var nullable = target.GetType().GetProperty("NullableDate");
            if (nullable != null)
                nullable.SetValue(target, date);
            else
                ((DatePicker)target).Date = date;
        }

        private void Answer(string text)
        {
            var dialog = dialogs.FirstOrDefault() ?? throw new ArgumentException("no alert is open");
            dialogs.RemoveAt(0);
            switch (dialog)
            {
                case AlertArguments alert: alert.SetResult(text == alert.Accept); break;
                case ActionSheetArguments sheet: sheet.SetResult(text); break;
                case PromptArguments prompt: prompt.SetResult(text == prompt.Cancel ? null : text); break;
            }
        }

        private void Back()
        {
            if (flyoutOpen)
            {
                flyoutOpen = false;
                return;
            }
            if (PopupNavigation.Instance.PopupStack.LastOrDefault() is Rg.Plugins.Popup.Pages.PopupPage popup)
            {
                if (!((bool)Call(popup, "OnBackButtonPressed")))
                    _ = PopupNavigation.Instance.PopAsync();
                return;
            }
            if (App.MainPage.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                if (!modal.SendBackButtonPressed())
                    _ = App.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!App.MainPage.SendBackButtonPressed())
                Xamarin.Forms.Device.PlatformServices.QuitApplication();
        }

        /// <summary>A scan: the open camera screen or camera view reads it, else a Zebra's DataWedge, else the keyboard-wedge scanner types it into the focused entry: a scanner entry takes the newline that ends it as text, a plain entry as its return key.</summary>
        private void Scan(string code)
        {
            if (PlatformServices.Camera.IsOpen)
            {
                PlatformServices.Camera.Answer(code);
                return;
            }
            var camera = Roots(Page).SelectMany(Visible).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault(v => v.IsScanning);
            if (camera != null)
            {
                camera.RaiseScanResult(code);
                return;
            }
            if (App.IsZebraDevice && DependencyService.Get<Services.IDataWedgeScanner>() is DataWedge wedge && wedge.Enabled)
            {
                // The scan is always reported as EAN-13 whatever the code is, whereas a real
                // DataWedge reports the symbology it actually read.
                wedge.TriggerOnDataEvent(new Models.DataWedgeScannedEventArgs(code, "LABEL-TYPE-EAN13"));
                return;
            }
            var entry = Roots(Page).SelectMany(Visible).OfType<Entry>().FirstOrDefault(e => e.IsFocused) ?? Roots(Page).SelectMany(Visible).OfType<Services.CustomKeyboardlessEntry>().FirstOrDefault()
                ?? throw new ArgumentException("nothing on the screen reads a scan");
            if (entry is Services.CustomKeyboardlessEntry)
                entry.Text = code + "\n";
            else
                TypeInto(entry, code);
        }

        /// <summary>The flyout's rows: each item through its own template where it has one (rows that show nothing are left out), else its title.</summary>
        private List<(Element Item, string Text, Element View)> FlyoutRows()
        {
            var list = new List<(Element, string, Element)>();
            foreach (var entry in ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g))
            {
                var item = entry.GetType().Name == "MenuShellItem" ? (Element)entry.GetType().GetProperty("MenuItem", AnyInstance).GetValue(entry) : entry;
                if (!Shell.GetFlyoutItemIsVisible(item) || item is BaseShellItem b && !b.IsVisible)
                    continue;
                var template = item is MenuItem ? Shell.GetMenuItemTemplate(item) : Shell.GetItemTemplate(item);
                if (template == null)
                {
                    list.Add((item, item is BaseShellItem shellItem ? shellItem.Title : ((MenuItem)item).Text, null));
                    continue;
                }
                if (!flyoutRows.TryGetValue(item, out var view))
                    flyoutRows[item] = view = Attach((Element)template.CreateContent(), item);
                var line = new StringBuilder();
                Print(view, line, Names(view));
                var text = line.ToString().Trim().Replace(Environment.NewLine, " | ");
                if (text.Length > 0)
                    list.Add((item, text, view));
            }
            return list;
        }

        private static Element Attach(Element view, Element parent)
        {
            view.Parent = parent;
            if (parent is MenuItem || parent is BaseShellItem)
                view.BindingContext = parent;
            return view;
        }
    }
}

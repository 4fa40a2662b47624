// Stand-in for the Android platform (no Android here): menus as plain lists of items. The options
// menu, a toolbar's menu and a navigation view's menu are such lists; the platform chooses an item
// for the host as a tap would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(string title);

        void Clear();

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        void RemoveItem(int id);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetIcon(Drawable icon);

        IMenuItem SetIcon(int iconRes);

        void SetShowAsAction(ShowAsAction actionEnum);

        IMenuItem SetTitle(string title);

        IMenuItem SetVisible(bool visible);
    }

    // A view that shows a menu whose items a tap can choose (a toolbar, a navigation view).
    internal interface IMenuHost
    {
        IMenu HostedMenu { get; }

        void OnHostedItemSelected(IMenuItem item);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> m_items = new List<MenuItem>();

        internal IEnumerable<IMenuItem> VisibleItems
        {
            get { return m_items.Where(i => i.Visible).ToList(); }
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            MenuItem lItem = new MenuItem(itemId, title) { Order = order };
            int lIndex = m_items.FindIndex(i => i.Order > order);
            m_items.Insert(lIndex < 0 ? m_items.Count : lIndex, lItem);
            return lItem;
        }

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public IMenuItem FindItem(int id)
        {
            return m_items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return m_items[index];
        }

        public void RemoveItem(int id)
        {
            // Every item with the id is removed here, while Android's menu removes only the first
            // item that has it.
            m_items.RemoveAll(i => i.ItemId == id);
        }

        // The items of a menu resource file (Resources/menu/<name>.xml), in order.
        internal void AddFromResource(string menuName)
        {
            string lFile = Android.Content.Res.ResourceTable.FileOf("menu", menuName);
            if (lFile == null)
            {
                throw new FileNotFoundException("menu resource " + menuName);
            }
            // Only each item's id and title are read here, so icons, visibility, checked state,
            // ordering and show-as-action attributes in the file are ignored, unlike Android's
            // menu inflater, which applies them.
            foreach (XElement lItem in XDocument.Load(lFile).Descendants("item"))
            {
                string lId = (string)lItem.Attributes().FirstOrDefault(a => a.Name.LocalName == "id");
                string lTitle = (string)lItem.Attributes().FirstOrDefault(a => a.Name.LocalName == "title");
                Add(0, Android.Content.Res.ResourceTable.IdOfReference(lId), 0, Android.Content.Res.ResourceTable.Text(lTitle));
            }
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int itemId, string title)
        {
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }

        internal string Title { get; private set; }

        internal int Order { get; set; }

        internal bool Visible { get; private set; } = true;

        internal bool Checked { get; private set; }

        public IMenuItem SetChecked(bool @checked)
        {
            Checked = @checked;
            return this;
        }

        /// <summary>
        /// The icon is dropped in this stub, unlike Android, where the menu item keeps it and
        /// returns it from its icon getter.
        /// </summary>
        public IMenuItem SetIcon(Drawable icon)
        {
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            return this;
        }

        /// <summary>
        /// The display mode is ignored in this stub, unlike Android, which uses it to decide
        /// whether the item shows in the app bar or in the overflow menu.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum)
        {
        }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            Visible = visible;
            return this;
        }
    }
}

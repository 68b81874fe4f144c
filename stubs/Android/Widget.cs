// Stand-in for Android.Widget: the widgets, adapters and toasts that the app uses, as the device's
// commands touch them and its screen shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }

        public void SetText(int resid) => Text = Device.GetString(resid);
        public void SetHint(int resid) => Hint = Device.GetString(resid);

        internal override string Details() =>
            " " + Device.Quote(Text) + (string.IsNullOrEmpty(Text) && Hint != null ? " hint " + Device.Quote(Hint) : "");
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;
        IOnCheckedChangeListener listener;

        public CompoundButton(Context context) : base(context) { }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                listener?.OnCheckedChanged(this, value);
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => this.listener = listener;

        /// <summary>A touch ticks the box (a check box toggles), then clicks.</summary>
        internal override void Touch()
        {
            if (!Enabled) return;
            Checked = this is RadioButton || !Checked;
            base.Touch();
        }

        internal override string Details() => base.Details() + (Checked ? " (checked)" : "");
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        internal override void Touch()
        {
            // Others are unchecked only on a touch; setting Checked from code leaves the rest of
            // the group checked, unlike Android's RadioGroup.
            if (Enabled)
                foreach (var group in Device.Top.Views().SelectMany(v => v.Flatten()).OfType<RadioGroup>().Where(g => g.ChildViews.Contains(this)))
                    foreach (var other in group.ChildViews.OfType<RadioButton>().Where(r => r != this)) other.Checked = false;
            base.Touch();
        }
    }

    public class RadioGroup : ViewGroup
    {
        public RadioGroup(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        string image;

        public ImageView(Context context) : base(context) { }

        public void SetImageResource(int resId) => image = Device.NameOf(resId).name;
        /// <summary>
        /// A null bitmap throws here, while Android takes it and clears the image.
        /// </summary>
        public void SetImageBitmap(Bitmap bm) => image = "bitmap " + bm.Width + "x" + bm.Height;

        internal override string Details() => image == null ? "" : " image " + image;
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Toast(text);
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    /// <summary>Rows of text from a string-array resource.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly string[] items;

        ArrayAdapter(Context context, string[] items) { this.context = context; this.items = items; }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, Device.GetStringArray(textArrayResId));

        public void SetDropDownViewResource(int resource) { }

        public override int Count => items.Length;
        public override Java.Lang.Object GetItem(int position) => items[position];
        public override long GetItemId(int position) => position;
        /// <summary>
        /// A new row is built every time and convertView is ignored, as is the layout given to
        /// CreateFromResource.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = items[position] };
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter { get; set; }
        public int Count => Adapter?.Count ?? 0;
        /// <summary>
        /// No adapter or a negative position throws here; Android returns null for both.
        /// </summary>
        public Java.Lang.Object GetItemAtPosition(int position) => Adapter.GetItem(position);

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        int selected;

        public Spinner(Context context) : base(context) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public long SelectedItemId => Adapter.GetItemId(selected);

        /// <summary>
        /// The new row is only stored: no ItemSelected is raised, while Android tells its listener
        /// of a changed selection.
        /// </summary>
        public void SetSelection(int position) => selected = position;

        /// <summary>The dealer picks a row: a new choice tells the listener.</summary>
        internal void Pick(int position)
        {
            if (position < 0 || position >= Count) throw new ArgumentOutOfRangeException(nameof(position), "no row " + position);
            if (!Enabled || position == selected) return;
            selected = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, Adapter.GetItemId(position)));
        }

        internal override string Details() => Adapter == null ? "" : " " + Device.Quote(GetItemAtPosition(selected).ToString());
    }

    /// <summary>Keeps one row view a position, handed back to the adapter as its convertView.</summary>
    public class ListView : AdapterView
    {
        readonly Dictionary<int, View> rows = new Dictionary<int, View>();
        BaseAdapter shown;

        public ListView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal View Row(int position)
        {
            if (position < 0 || position >= Count) throw new ArgumentOutOfRangeException(nameof(position), "no row " + position);
            if (shown != Adapter) { rows.Clear(); shown = Adapter; }
            rows.TryGetValue(position, out var convert);
            return rows[position] = Adapter.GetView(position, convert, this);
        }

        internal void ClickRow(int position)
        {
            var row = Row(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, Adapter.GetItemId(position)));
        }

        internal override string Details() => " " + Count + " rows";
    }
}

/*
 * Extends the WinForms ListView with column sorting and per-cell images. A header click, a SortBy
 * call or the SortedBy setter goes through SortBy(int). That method flips the direction on the
 * column already sorted, or starts a new column ascending. SortBy(int, SortOrder) then stores the
 * column and direction in one ExListViewSorter installed as ListViewItemSorter, sets sort-arrow
 * header images and calls Sort. The list is owner-drawn: headers and non-Details views use default
 * drawing, while OnDrawSubItem paints ExListViewSubItem cells that hold an image. Public methods
 * called from another thread re-run themselves on the UI thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace FENRATRA.UX.Controls {
	[ToolboxBitmap(typeof(ListView))]
	public class ExListView : ListView
	{
		/// <summary>
		/// Created lazily by the first SortBy call and then kept; its SortColumn and Order are the
		/// sort state that the other members read.
		/// </summary>
		private ExListViewSorter sorter;
		private bool sortable = true;
		/// <summary>
		/// The sorted column's own header image key from before a sort arrow replaced it, put back
		/// when another column becomes the sort column; empty means nothing was saved.
		/// </summary>
		private string imageKey = string.Empty;

		#region Construction / Destruction
		public ExListView() : base()
		{
			// Owner drawing is what routes painting through the OnDraw overrides below.
			this.OwnerDraw = true;

			// Double buffering, the skipped background erase in WndProc and the theme setup in
			// OnHandleCreated all apply only when the OS major version is above 5.
			if (Environment.OSVersion.Version.Major > 5) {
				this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			this.ColumnClick += new ColumnClickEventHandler(this.ExListView_ColumnClick);
		}
		#endregion

		#region Public Properties
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SortedBy
		{
			// Null until the list has been sorted.
			get { return this.sorter == null || this.sorter.SortColumn == -1 ? null : this.Columns[this.sorter.SortColumn].Name; }
			// Goes through SortBy(string), so setting the name of the column already sorted
			// reverses its direction instead of leaving it unchanged.
			set { this.SortBy(value); }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Sortable
		{
			get { return this.sortable; }
			set { this.sortable = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Looks up the column by its Name through Columns.IndexOfKey and hands the index to
		/// SortBy(int).
		/// </summary>
		public void SortBy(string column)
		{
			if (!this.sortable) {
				throw new InvalidOperationException("This ExListView is non-sortable.");
			}

			this.SortBy(this.Columns.IndexOfKey(column));
		}

		/// <summary>
		/// Works like a header click: the same column as last time flips direction, and any other
		/// column sorts ascending. Example: the first click on column 2 finds SortColumn -1 and
		/// sorts 2 ascending. A second click on 2 sorts it descending. A click on 3 then restores
		/// column 2's header and sorts 3 ascending.
		/// </summary>
		public void SortBy(int column)
		{
			if (!this.sortable) {
				throw new InvalidOperationException("This ExListView is non-sortable.");
			}

			// Invoke waits until the call has run on the UI thread, so the sort is done when this
			// returns.
			if (this.InvokeRequired) {
				this.Invoke(new delegateSortByIndex(this.SortBy), new object[] { column });
				return;
			}

			if (this.sorter == null) {
				this.sorter = new ExListViewSorter();
				this.ListViewItemSorter = this.sorter;
			}

			Win32.SendMessage(this.Handle, 0x108C, column, 0); // LVM_SETSELECTEDCOLUMN

			// Reverse order if column already sorted
			if (column == this.sorter.SortColumn) {
				if (this.sorter.Order == SortOrder.Ascending) {
					this.SortBy(column, SortOrder.Descending);
				} else {
					this.SortBy(column, SortOrder.Ascending);
				}
			} else {
				// Restores the previous sort column's header: with a saved key the old image goes
				// back; otherwise an earlier sort column's header is rebuilt.
				if (this.imageKey != string.Empty && this.Columns.Count > this.sorter.SortColumn) {
					this.Columns[this.sorter.SortColumn].ImageKey = this.imageKey;
				} else if (this.sorter.SortColumn != -1) {
					// The header is rebuilt from its Text, Name, Tag and Width only and put back
					// at the same index, so the sort arrow is not carried over; layout is
					// suspended around the remove and insert, and the old header is disposed once
					// replaced.
					ColumnHeader column1 = this.Columns[this.sorter.SortColumn];
					ColumnHeader column2 = new ColumnHeader() {
						Text = column1.Text,
						Name = column1.Name,
						Tag = column1.Tag,
						Width = column1.Width
					};
					int columnIndex = column1.Index;

					this.SuspendLayout();

					this.Columns.RemoveAt(columnIndex);
					this.Columns.Insert(columnIndex, column2);

					this.ResumeLayout(false);
					this.PerformLayout();
					column1.Dispose();
				}

				// Sort ascending by default
				this.SortBy(column, SortOrder.Ascending);
			}
		}

		/// <summary>
		/// Sets an exact direction, unlike SortBy(int); the sorter is updated before Sort so the
		/// comparer reads the new column and order.
		/// </summary>
		public void SortBy(int column, SortOrder direction)
		{
			if (!this.sortable) {
				throw new InvalidOperationException("This ExListView is non-sortable.");
			}

			if (this.InvokeRequired) {
				this.Invoke(new delegateSortByDirection(this.SortBy), new object[] { column, direction });
				return;
			}

			if (this.sorter == null) {
				this.sorter = new ExListViewSorter();
				this.ListViewItemSorter = this.sorter;
			}

			Win32.SendMessage(this.Handle, 0x108C, column, 0); // LVM_SETSELECTEDCOLUMN
			this.sorter.SortColumn = column;
			this.sorter.Order = direction;

			// Saves the column's own image for a later restore, but never a sort arrow key, which
			// would otherwise be restored as if it were the original.
			if (this.Columns[column].ImageKey != "imgSortAsc" && this.Columns[column].ImageKey != "imgSortDesc")
			{
				this.imageKey = this.Columns[column].ImageKey;
			}

			// Arrows appear only when the small image list holds the keys imgSortAsc or
			// imgSortDesc; SortOrder.None changes no image.
			if (this.SmallImageList != null) {
				switch (direction) {
					case SortOrder.Ascending:
						if (this.SmallImageList.Images.ContainsKey("imgSortAsc")) {
							this.Columns[column].ImageKey = "imgSortAsc";
						}
						break;
					case SortOrder.Descending:
						if (this.SmallImageList.Images.ContainsKey("imgSortDesc")) {
							this.Columns[column].ImageKey = "imgSortDesc";
						}
						break;
				}
			}

			this.Sort();
		}

		/// <summary>
		/// Replaces one subitem on the UI thread; an item or subitem index at or past its count is
		/// ignored without error.
		/// </summary>
		public void UpdateSubItem(int item, int subItem, ListViewItem.ListViewSubItem sli)
		{
			if (this.InvokeRequired) {
				this.Invoke(new delegateUpdateSubItem(this.UpdateSubItem), new object[] { item, subItem, sli });
				return;
			}

			if (this.Items.Count > item && this.Items[item].SubItems.Count > subItem) {
				this.Items[item].SubItems[subItem] = sli;
			}
		}

		/// <summary>
		/// Marshals synchronously so the item can be returned to a caller on another thread.
		/// </summary>
		public ListViewItem GetListItem(int item)
		{
			if (this.InvokeRequired) {
				return (ListViewItem)this.Invoke(new delegateGetListItem(this.GetListItem), new object[] { item });
			}

			return this.Items[item];
		}
		#endregion

		#region Overrides
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Background erase messages are dropped when the OS major version is above 5, matching
			// the double-buffered painting set up in the constructor.
			if (Environment.OSVersion.Version.Major > 5) {
				switch (m.Msg) {
					case 0x0014: // WM_ERASEBKGND
						return;
				}
			}
			base.WndProc(ref m);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// Theme and extended style need a window handle, so they are applied after base
			// creation, and again whenever the handle is created anew.
			if (Environment.OSVersion.Version.Major > 5) {
				Win32.SetWindowTheme(this.Handle, "explorer", null);
				Win32.SendMessage(this.Handle, Win32.LVM_SETEXTENDEDLISTVIEWSTYLE, 0x100000, 0x100000);
			}
		}
		#endregion

		#region Private Methods
		private void ExListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Header clicks sort only when Sortable is true, so a non-sortable list ignores clicks
			// instead of throwing from SortBy.
			if (this.sortable) {
				this.SortBy(e.Column);
			}
		}
		#endregion

		#region Protected Methods
		[System.Diagnostics.DebuggerStepThrough]
		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			// Headers are always drawn by the system.
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		[System.Diagnostics.DebuggerStepThrough]
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			// In Details view each cell is left to OnDrawSubItem, which decides per cell.
			if (this.View != View.Details) {
				e.DrawDefault = true;
			}

			base.OnDrawItem(e);
		}

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			// Cells that are not an ExListViewSubItem get default drawing; an ExListViewSubItem
			// cell with an image gets only the image painted, not its text.
			if (e.SubItem is ExListViewSubItem) {
				ExListViewSubItem sli = (ExListViewSubItem)e.SubItem;

				if (sli.ColumnImageIndex != -1 || sli.ColumnImageKey != string.Empty) {
					Bitmap bitmap;
					int width = e.Bounds.Width, height = e.Bounds.Height;

					// The index wins over the key if both are set, though the ExListViewSubItem
					// setters keep only one of them.
					if (sli.ColumnImageIndex != -1) {
						bitmap = (Bitmap)this.Columns[e.ColumnIndex].ImageList.Images[sli.ColumnImageIndex];
					} else {
						bitmap = (Bitmap)this.Columns[e.ColumnIndex].ImageList.Images[sli.ColumnImageKey];
					}

					// The drawn size is the smaller of image and cell in each dimension, so a
					// large image is squeezed into the cell rather than overflowing it.
					if (bitmap.Width < width) {
						width = bitmap.Width;
					}

					if (bitmap.Height < height) {
						height = bitmap.Height;
					}

					// Only the horizontal part of Align is used; the image is always drawn at the
					// top of the cell.
					int x = e.Bounds.X;
					int y = e.Bounds.Y;

					if (sli.Align == ContentAlignment.BottomCenter || sli.Align == ContentAlignment.MiddleCenter || sli.Align == ContentAlignment.TopCenter) {
						// Centred example: a 100 pixel cell and a 16 pixel bitmap give x = X + 50
						// - 8 = X + 42.
						x = x + e.Bounds.Width / 2 - bitmap.Width / 2;
					} else if (sli.Align == ContentAlignment.BottomLeft || sli.Align == ContentAlignment.MiddleLeft || sli.Align == ContentAlignment.TopLeft) {
						// Left and right alignment add a 3 pixel inset when the drawn width still
						// fits with it; right-aligned with 100 and 16 gives X + 100 - 16 - 3 = X +
						// 81.
						if (width <= e.Bounds.Width - 3) {
							x = x + 3;
						}
					} else if (sli.Align == ContentAlignment.BottomRight || sli.Align == ContentAlignment.MiddleRight || sli.Align == ContentAlignment.TopRight) {
						if (width <= e.Bounds.Width - 3) {
							x = x + e.Bounds.Width - bitmap.Width - 3;
						} else {
							x = x + e.Bounds.Width - bitmap.Width;
						}
					}

					e.Graphics.DrawImage(bitmap, x, y, width, height);
					// The image list hands out a new bitmap on every read.
					bitmap.Dispose();
				}
			} else {
				e.DrawDefault = true;
			}

			base.OnDrawSubItem(e);
		}
		#endregion

		#region Delegates
		/// <summary>
		/// Delegate types used to re-run the matching methods through Invoke.
		/// </summary>
		private delegate void delegateSortByIndex(int column);
		private delegate void delegateSortByDirection(int column, SortOrder direction);
		public delegate void delegateUpdateSubItem(int item, int subItem, ListViewItem.ListViewSubItem sli);
		public delegate ListViewItem delegateGetListItem(int item);
		#endregion
	}
	#region Extended Support Classes
	public class ExListViewItem : ListViewItem
	{
		#region Construction / Destruction
		public ExListViewItem() : base()
		{
		}
		#endregion
	}

	/// <summary>
	/// Compares ListViewItems case-insensitively by their text in column SortColumn, with Order
	/// deciding the sign.
	/// </summary>
	public class ExListViewSorter : System.Collections.IComparer
	{
		#region Private variables
		/// <summary>
		/// -1 means no sort column, and Compare then reports every pair as equal.
		/// </summary>
		private int sorted = -1;
		private SortOrder order;
		private System.Collections.CaseInsensitiveComparer comparer;
		#endregion

		#region Construction / Destruction
		public ExListViewSorter() : base()
		{
			this.comparer = new System.Collections.CaseInsensitiveComparer();
		}
		#endregion

		#region Public Properties
		public SortOrder Order
		{
			get { return this.order; }
			set { this.order = value; }
		}

		public int SortColumn
		{
			get { return this.sorted;  }
			set { this.sorted = value; }
		}
		#endregion

		#region Public Methods
		public int Compare(object x, object y)
		{
			if (this.sorted != -1) {
				ListViewItem item1 = (ListViewItem)x;
				ListViewItem item2 = (ListViewItem)y;
				int value = 0;

				if (this.sorted == 0) {
					// Empty text sorts after non-empty text and returns before Order is applied,
					// so blank cells stay at the bottom in both directions.
					if (item1.Text == string.Empty && item2.Text != string.Empty) {
						return 1;
					} else if (item1.Text != string.Empty && item2.Text == string.Empty) {
						return -1;
					} else {
						value = this.comparer.Compare(item1.Text, item2.Text);  
					}
				} else {
					// A row with fewer subitems reads as empty in this column.
					string text1 = this.sorted < item1.SubItems.Count ? item1.SubItems[this.sorted].Text : string.Empty;
					string text2 = this.sorted < item2.SubItems.Count ? item2.SubItems[this.sorted].Text : string.Empty;
					if (text1 == string.Empty && text2 != string.Empty) {
						return 1;
					} else if (text1 != string.Empty && text2 == string.Empty) {
						return -1;
					} else {
						value = this.comparer.Compare(text1, text2);
					}
				}

				// SortOrder.None falls through to 0, treating every pair as equal.
				if (this.order == SortOrder.Ascending) {
					return value;
				} else if (this.order == SortOrder.Descending) {
					return -value;
				}
			}
    
			return 0;
		}
		#endregion
	}

	/// <summary>
	/// A subitem that carries an image by ImageList index or key, drawn by ExListView.OnDrawSubItem
	/// and placed horizontally by Align.
	/// </summary>
	public class ExListViewSubItem : ListViewItem.ListViewSubItem
	{
		#region Private Variables
		private Control hosted;
		/// <summary>
		/// -1 together with an empty key means no image; OnDrawSubItem draws only when one of them
		/// is set.
		/// </summary>
		private int imageIndex = -1;
		private string imageKey = string.Empty;
		private ContentAlignment align = ContentAlignment.MiddleCenter;
		#endregion

		#region Construction / Destruction
		public ExListViewSubItem(ListViewItem owner, int imageIndex) : base(owner, string.Empty)
		{
			this.imageIndex = imageIndex;
		}

		public ExListViewSubItem(ListViewItem owner, int imageIndex, string text) : base(owner, text)
		{
			this.imageIndex = imageIndex;
		}

		public ExListViewSubItem(ListViewItem owner, string imageKey) : base(owner, string.Empty)
		{
			this.imageKey = imageKey;
		}

		public ExListViewSubItem(ListViewItem owner, string imageKey, string text) : base(owner, text)
		{
			this.imageKey = imageKey;
		}

		public ExListViewSubItem(ListViewItem owner, Control hostedControl) : base(owner, string.Empty)
		{
			this.hosted = hostedControl;
		}
		#endregion

		#region Public Properties
		public int ColumnImageIndex
		{
			get { return this.imageIndex; }
			// Setting the index clears the key and setting the key resets the index to -1, so only
			// one image reference is live at a time.
			set { this.imageIndex = value; this.imageKey = string.Empty; }
		}

		public string ColumnImageKey
		{
			get { return this.imageKey; }
			set { this.imageKey = value; this.imageIndex = -1; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(ContentAlignment), "MiddleCenter")]
		public ContentAlignment Align
		{
			get { return this.align; }
			set { this.align = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Control HostedControl
		{
			get { return this.hosted; }
			set { this.hosted = value; }
		}
		#endregion
	}
	#endregion
}

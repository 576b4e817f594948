/*
 * Holds the cards of one kanban grid cell in a panel and tracks how many cards are shown and how
 * many are held back. Add and Insert attach a card to this slice and raise the visible count.
 * RemoveAt and RemoveAll hand cards back to the pool given in the constructor or through
 * SetCardPool. Every count change passes through OnCountChanged, which collapses the empty card
 * panel and shows the load-more panel while any cards are held back. Clicking that button raises
 * LoadMore. The selection helpers walk the panel's children, so they only ever touch visible
 * cards.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for KanbanSlice.xaml
    /// </summary>
    public partial class KanbanSlice : UserControl
    {
        /// <summary>
        /// Raised when the load-more button is clicked. The slice adds no cards on its own in
        /// response.
        /// </summary>
        public event EventHandler LoadMore;

        public int RowIndex;
        public int ColumnIndex;
        public object RowKey;
        public object ColumnKey;
        public int MaxVisibleItems;
        /// <summary>
        /// Batch size that, within this class, only feeds the load-more button text.
        /// </summary>
        public int MaxIncrement = 10;

        /// <summary>
        /// Callers set the held-back count through InvisibleCount. The visible count is kept in
        /// step with the panel by Add, Insert, RemoveAt and RemoveAll.
        /// </summary>
        private int invisibleItemsCount;
        private int visibleItemsCount;
        private ObjectPool<Card> cardPool;

        public KanbanSlice(ObjectPool<Card> cardPool)
        {
            InitializeComponent();
            this.cardPool = cardPool;
            this.AllowDrop = true;
            // Both enlarge the separator and button text by two points over the size set in the
            // markup.
            this.separator.FontSize += 2;
            this.loadMoreButton.FontSize += 2;
            this.RefreshLoadMoreText();
            extraPanel.Visibility = Visibility.Collapsed;
            // Running this once at construction starts the slice with the empty card panel
            // collapsed.
            this.OnCountChanged();
        }

        public void SetCardPool(ObjectPool<Card> cardPool)
        {
            this.cardPool = cardPool;
        }

        private void RefreshLoadMoreText()
        {
            // With MaxIncrement 10 and 25 held-back cards this shows "Load 10 / 25 more...". With
            // 7 or with exactly 10 it shows just that number.
            if (this.invisibleItemsCount > this.MaxIncrement)
            {
                this.loadMoreButton.Content = "Load " + MaxIncrement + " / " + invisibleItemsCount + " more...";
            }
            else
            {
                this.loadMoreButton.Content = "Load " + this.invisibleItemsCount + " more...";
            }
        }

        /// <summary>
        /// Leaves only the card with this id selected. IsSelected is written only when its value
        /// actually changes.
        /// </summary>
        public void SelectOnly(int workItemId)
        {
            foreach (Card card in this.cardsPanel.Children)
            {
                if (card.WorkItemId == workItemId)
                {
                    if (!card.IsSelected)
                    {
                        card.IsSelected = true;
                    }
                }
                else
                {
                    if (card.IsSelected)
                    {
                        card.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same as the single-id overload, except that every card whose id appears in the array
        /// stays or becomes selected.
        /// </summary>
        public void SelectOnly(int[] workItemIds)
        {
            foreach (Card card in this.cardsPanel.Children)
            {
                if (Common.Common.IndexOf(card.WorkItemId, workItemIds) >= 0)
                {
                    if (!card.IsSelected)
                    {
                        card.IsSelected = true;
                    }
                }
                else
                {
                    if (card.IsSelected)
                    {
                        card.IsSelected = false;
                    }
                }
            }
        }

        public void Unselect(int workItemId)
        {
            foreach (Card card in this.cardsPanel.Children)
            {
                if (card.WorkItemId == workItemId && card.IsSelected)
                {
                    card.IsSelected = false;
                }
            }
        }

        public int[] GetCurrentSelection()
        {
            // Returns null rather than an empty array when nothing is selected. An id shared by
            // several selected cards is listed once.
            List<int> selection = null;
            foreach (Card card in this.cardsPanel.Children)
            {
                if (card.IsSelected)
                {
                    if (selection == null)
                    {
                        selection = new List<int>();
                    }
                    if (!selection.Contains(card.WorkItemId))
                    {
                        selection.Add(card.WorkItemId);
                    }
                }
            }
            return selection?.ToArray();
        }

        public void UnselectAll()
        {
            foreach (Card card in this.cardsPanel.Children)
            {
                if (card.IsSelected)
                {
                    card.IsSelected = false;
                }
            }
        }

        public int VisibleCount
        {
            get
            {
                return visibleItemsCount;
            }
        }

        public int InvisibleCount
        {
            get
            {
                return invisibleItemsCount;
            }
            set
            {
                invisibleItemsCount = value;
                OnCountChanged();
            }
        }

        public int Count
        {
            get
            {
                // For example, 5 shown and 12 held back gives 17.
                return this.visibleItemsCount + invisibleItemsCount;
            }
        }

        public void Add(Card card)
        {
            card.Slice = this;
            this.cardsPanel.Children.Add(card);
            ++this.visibleItemsCount;
            OnCountChanged();
        }

        public void Insert(int index, Card card)
        {
            card.Slice = this;
            this.cardsPanel.Children.Insert(index, card);
            ++this.visibleItemsCount;
            OnCountChanged();
        }

        public void RemoveAt(int index)
        {
            // The card goes back to the pool before it leaves the panel. The index must fall
            // within the visible cards.
            this.cardPool.Return((this.cardsPanel.Children[index] as Card));
            this.cardsPanel.Children.RemoveAt(index);
            --this.visibleItemsCount;
            OnCountChanged();
        }

        public void RemoveAll()
        {
            // Always removing the first child avoids changing the collection while enumerating it.
            // The held-back count is left unchanged.
            while (this.cardsPanel.Children.Count > 0)
            {
                Card card = (this.cardsPanel.Children[0] as Card);
                this.cardsPanel.Children.Remove(card);
                this.cardPool.Return(card);
            }
            this.visibleItemsCount = 0;
            OnCountChanged();
        }

        protected void OnCountChanged()
        {
            if (this.visibleItemsCount > 0)
            {
                UIHelper.MakeVisible(this.cardsPanel);
            }
            else
            {
                UIHelper.MakeCollapsed(this.cardsPanel);
            }

            // The load-more text is refreshed only while cards are held back, because otherwise
            // its panel is collapsed.
            if (this.invisibleItemsCount > 0)
            {
                RefreshLoadMoreText();
                UIHelper.MakeVisible(this.extraPanel);
            }
            else
            {
                UIHelper.MakeCollapsed(this.extraPanel);
            }
        }

        public Card GetItem(int index)
        {
            // The cast throws if the child at this index is not a Card.
            return (Card)this.cardsPanel.Children[index];
        }

        private void loadMoreButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoadMore.Invoke(this, new EventArgs());
        }

        public int[] GetVisibleWorkItemIds()
        {
            // Ids come out in panel order with duplicates kept, and an empty panel gives an empty
            // array.
            IList<int> workItemIds = new List<int>();
            foreach (Card card in this.cardsPanel.Children)
            {
                workItemIds.Add(card.WorkItemId);
            }
            return workItemIds.ToArray();
        }
    }
}

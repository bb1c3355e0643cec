/*
 * Stores items in an ArrayList and runs in one of two modes, chosen by the page length: at zero
 * every call goes straight to the base ArrayList, and above zero items go into a list of
 * fixed-size Page objects. Adding always fills the last page. When it is full, Save is called on
 * it and a new page is started. Reads, writes and removals work out which page holds an index,
 * call Activate on that page if its state is Saved, and then call Save on the other activated
 * pages. Serialization writes whichever layout the mode uses and reads it back by the same keys.
 */
namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Internal page state.
    /// </summary>
    internal enum PageState
    {
        /// <summary>
        /// Page activated. In memory.
        /// </summary>
        Activated,

        /// <summary>
        /// Page saved to disk.
        /// </summary>
        Saved
    }


    /// <summary>
    /// Implements ISerializable itself, so the paged layout is written through GetObjectData rather
    /// than through ArrayList's own contents.
    /// </summary>
    [Serializable()]
    public class PaginatedList : ArrayList, ISerializable
    {
        /// <summary>
        /// Zero means unpaged mode; the default constructor leaves it at zero and the page list
        /// empty.
        /// </summary>
        int _pageLength;
        /// <summary>
        /// Index of the page being filled. It starts at -1 so the first AddPage moves it to 0.
        /// </summary>
        int _pageNumber = -1;


        List<Page> _pages = new List<Page>();


        /// <summary>
        /// Ctor.
        /// </summary>
        public PaginatedList()
        {
            //do not use Page by default.
        }


        /// <summary>
        /// Starts with one empty page, so Add can index _pages[_pageNumber] straight away.
        /// </summary>
        public PaginatedList(int pageSize)
        {
            _pageLength = pageSize;
            AddPage();
        }


        /// <summary>
        /// Reads back the keys GetObjectData wrote. The mode is decided by "pageLength" before any
        /// other key is read.
        /// </summary>
        public PaginatedList(SerializationInfo info, StreamingContext context)
        {
            _pageLength = info.GetInt32("pageLength");

            // Unpaged data was written as one flat ArrayList, so it is copied back into the base
            // list.
            if ((_pageLength == 0))
            {
                var arrayList = (ArrayList)info.GetValue("arraylist", typeof(ArrayList));
                AddRange(arrayList);
            }
            else
            {
                _pageNumber = info.GetInt32("pageNumber");
                _pages = (List<Page>)info.GetValue("pageList", typeof(List<Page>));
            }
        }


        /// <summary>
        /// Example with a page length of 3: the fourth Add saves page 0, opens page 1 (_pageNumber
        /// becomes 1) and puts the item there. Count then sums to 4, so 3 is returned.
        /// </summary>
        public override int Add(object value)
        {
            if (_pageLength > 0)
            {
                if ((_pages[(_pageNumber)].Count < _pageLength))
                {
                    _pages[(_pageNumber)].Add(value);
                }
                else
                {
                    _pages[(_pageNumber)].Save();
                    AddPage();
                    _pages[(_pageNumber)].Add(value);
                }
            }
            else
            {
                base.Add(value);
            }

            // Returns the new item's index, as ArrayList.Add does.
            return this.Count - 1;
        }


        /// <summary>
        /// Keeps _pageNumber pointing at the newest page, which is the one Add writes to.
        /// </summary>
        void AddPage()
        {
            _pages.Add(new Page(this._pageLength));
            _pageNumber++;
        }


        public override void Remove(object obj)
        {
            if (_pageLength == 0)
            {
                base.Remove(obj);
            }
            else
            {
                // The current page is checked first because it is the activated one. A hit there
                // needs no Activate or Save calls.
                if (_pages[(_pageNumber)].Contains(obj))
                {
                    _pages[_pageNumber].Remove(obj);
                    return;
                }

                // Each earlier page is activated in turn. After the check, every activated page
                // other than the current one is saved again, so at most two pages are activated at
                // once.
                for (int i = 0; i < (_pages.Count - 1); i++)
                {
                    if ((_pages[i].State == PageState.Saved))
                    {
                        _pages[i].Activate();
                    }

                    if (_pages[i].Contains(obj))
                    {
                        _pages[i].Remove(obj);
                        SaveOtherPages();
                        break;
                    }
                    else
                    {
                        SaveOtherPages();
                    }
                }
            }
        }


        public override void RemoveAt(int index)
        {
            if (_pageLength == 0)
            {
                base.RemoveAt(index);
                return;
            }

            int pageNo;
            int pageIndex;
            // Converts the flat index into a page number and an offset within that page, summing
            // page counts in order.
            GetListIndex(index, out pageNo, out pageIndex);
            if ((_pages[pageNo].State == PageState.Saved))
            {
                _pages[pageNo].Activate();
            }

            _pages[pageNo].RemoveAt(pageIndex);
            SaveOtherPages();
        }


        public override object this[int index]
        {
            get
            {
                if(_pageLength == 0)
                {
                    return base[index];
                }

                int pageNo;
                int pageIndex;
                GetListIndex(index, out pageNo, out pageIndex);
                if ((_pages[pageNo].State == PageState.Saved))
                {
                    _pages[pageNo].Activate();
                }

                // Both the page being filled and the page just read stay activated. Every other
                // activated page is saved.
                var skiplist = new List<int>();
                skiplist.Add(_pageNumber);
                skiplist.Add(pageNo);

                SaveOtherPages(skiplist);

                return _pages[pageNo][pageIndex];
            }
            set
            {
                if ((_pageLength == 0))
                {
                    base[index] = value;
                    return;
                }

                int pageNo;
                int pageIndex;
                GetListIndex(index, out pageNo, out pageIndex);
                if ((_pages[pageNo].State == PageState.Saved))
                {
                    _pages[pageNo].Activate();
                }

                _pages[pageNo][pageIndex] = value;
                SaveOtherPages();
            }
        }



        /// <summary>
        /// In paged mode the items come out page by page. Each page is activated before it is read
        /// and saved again after it is done, unless it is the current page.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            if ((_pageLength > 0))
            {
                foreach (Page page in _pages)
                {
                    if ((page.State == PageState.Saved))
                    {
                        page.Activate();
                    }

                    foreach (object item in page)
                    {
                        yield return item;
                    }
                    SaveOtherPages();
                }
            }
            else
            {
                // Unpaged mode yields the base ArrayList's items in order.
                var enumerator = base_GetEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
                yield break;
            }
        }


        IEnumerator base_GetEnumerator()
        {
            return base.GetEnumerator();
        }


        /// <summary>
        /// Clear the list.
        /// </summary>
        public override void Clear()
        {
            // In paged mode each page is emptied but the page list and _pageNumber stay as they
            // are, so later Adds continue on the same current page.
            if (_pageLength > 0)
            {
                foreach (Page page in _pages)
                {
                    page.Clear();
                }
            }
            else
            {
                base.Clear();
            }
        }


        /// <summary>
        /// Sort the list using a custom comparer
        /// </summary>
        /// <param name="comparer"></param>
        public override void Sort(IComparer comparer)
        {
            // In paged mode each page is sorted on its own with the comparer, so items are ordered
            // within a page but never moved between pages.
            if (_pageLength > 0)
            {
                foreach (Page page in _pages)
                {
                    if ((page.State == PageState.Saved))
                    {
                        page.Activate();
                    }

                    page.Sort(comparer);
                    SaveOtherPages();
                }
            }
            else
            {
                base.Sort(comparer);
            }
        }


        /// <summary>
        /// The number of objects contained in the list.
        /// </summary>
        public override int Count
        {
            // In paged mode the total is the sum of all page counts, so Add's returned index and
            // GetListIndex both depend on it.
            get
            {
                if ((_pageLength == 0))
                {
                    return base.Count;
                }

                int retval = 0;
                foreach (Page page in _pages)
                {
                    retval += page.Count;
                }

                return retval;
            }
        }


        /// <summary>
        /// Calls Save on each activated page whose position is not in the skip list. Pages already
        /// in the Saved state are only counted.
        /// </summary>
        void SaveOtherPages(List<int> skip)
        {
            Page page = default;
            int i = 0;
            foreach (Page page_loopVariable in _pages)
            {
                page = page_loopVariable;
                if ((page.State == PageState.Saved))
                {
                    i += 1;
                    continue;
                }

                if (!skip.Contains(i))
                {
                    page.Save();
                }

                i += 1;
            }
        }


        /// <summary>
        /// Same as the overload, with the current page (_pageNumber) as the only page kept
        /// activated.
        /// </summary>
        void SaveOtherPages()
        {
            Page page = default;
            int i = 0;
            foreach (Page page_loopVariable in _pages)
            {
                page = page_loopVariable;
                if ((page.State == PageState.Saved))
                {
                    i += 1;
                    continue;
                }

                if (_pageNumber != i)
                {
                    page.Save();
                }

                i += 1;
            }
        }


        /// <summary>
        /// Example with page counts 3, 3, 2 and index 7: 7 is not below 3, so it becomes 4 on page
        /// 1; 4 is not below 3, so it becomes 1 on page 2; 1 is below 2, so the result is page 2,
        /// offset 1.
        /// </summary>
        void GetListIndex(int index, out int pageNo, out int pageIndex)
        {
            pageNo = 0;
            pageIndex = index;
            var page = default(Page);
            foreach (Page page_loopVariable in _pages)
            {
                page = page_loopVariable;
                if (pageIndex < page.Count)
                    break;

                pageIndex -= page.Count;
                pageNo += 1;
            }
        }


        /// <summary>
        /// Writes "pageLength" first, then either a flat copy of the items or the current page
        /// number and the page list, matching the keys the serialization constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("pageLength", _pageLength);

            if (_pageLength == 0)
            {
                info.AddValue("arraylist", new ArrayList(this));
            }
            else
            {
                info.AddValue("pageNumber", _pageNumber);
                info.AddValue("pageList", _pages);
            }
        }
    }
}

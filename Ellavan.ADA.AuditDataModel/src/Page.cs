namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// One page of a PaginatedList: in memory while activated; Save writes its items to a temporary
    /// file and frees them, Activate reads them back.
    /// </summary>
    [Serializable]
    internal class Page : ArrayList
    {
        private PageState _state = PageState.Activated;
        private string _fileName;
        private int _savedCount;

        public Page(int capacity) : base(capacity)
        {
        }

        public PageState State => _state;

        /// <summary>A saved page still counts the items it holds on disk.</summary>
        public override int Count => _state == PageState.Saved ? _savedCount : base.Count;

        public override void Clear()
        {
            base.Clear();
            if (_fileName != null)
            {
                File.Delete(_fileName);
                _fileName = null;
            }
            _state = PageState.Activated;
        }

        public void Save()
        {
            if (_state == PageState.Saved)
            {
                return;
            }
            if (_fileName == null)
            {
                _fileName = Path.GetTempFileName();
            }
            using (var stream = File.Create(_fileName))
            {
                new BinaryFormatter().Serialize(stream, base.ToArray());
            }
            _savedCount = base.Count;
            base.Clear();
            _state = PageState.Saved;
        }

        public void Activate()
        {
            if (_state == PageState.Activated)
            {
                return;
            }
            object[] items;
            using (var stream = File.OpenRead(_fileName))
            {
                items = (object[])new BinaryFormatter().Deserialize(stream);
            }
            File.Delete(_fileName);
            _fileName = null;
            _state = PageState.Activated;
            base.AddRange(items);
        }
    }
}

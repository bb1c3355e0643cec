// Part of EllaVan.SnapInLib, missing from the tree and written from its callers (156 report folder and
// subscription views): the base of the product's MMC form views; its control learns through Show when the
// console shows the view.
using System;
using Microsoft.ManagementConsole;

namespace EllaVan.SnapInLib.Forms
{
    public class BaseFormView : FormView
    {
        public event EventHandler Show;

        protected override void OnShow()
        {
            if (Show != null)
                Show(this, EventArgs.Empty);
        }
    }
}

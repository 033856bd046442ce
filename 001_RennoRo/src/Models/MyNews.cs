/*
 * A news item's date, title and HTML body. TestoHtml starts null and only setSourceHtml fills it,
 * so a WebView bound to it shows nothing until that call.
 */
namespace RennoRo.Models
{
    using System;
    using RennoRo.Base;
    using Xamarin.Forms;

    /// <summary>
    /// One news item; testo is its HTML body, which setSourceHtml wraps for the WebView.
    /// </summary>
    public class MyNews : BaseModel
    {
        public DateTime data { get; set; }
        public string titolo { get; set; }
        public string testo { get; set; }

        private HtmlWebViewSource _TestoHtml;
        public HtmlWebViewSource TestoHtml
        {
            get { return _TestoHtml; }
            set
            {
                _TestoHtml = value;
                OnPropertyChanged("TestoHtml");
            }
        }

        public void setSourceHtml()
        {
            HtmlWebViewSource source = new HtmlWebViewSource();
            // testo is placed in the page unchanged, so its markup renders inside a justified div
            // with side padding; a null testo gives an empty div.
            source.Html = "<html><body><div style='text-align:justify;padding:0px 10px;'>" + this.testo + "</div></body></html>";
            this.TestoHtml = source;
        }
    }
}

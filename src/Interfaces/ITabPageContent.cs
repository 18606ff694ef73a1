/*
 * Contract for tab content: awaitable show, synchronous hide, and the page colour.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace obroza.Interfaces
{
    interface ITabPageContent
    {
        Task OnShow();
        void OnHide();
        Color PageColor();
    }
}

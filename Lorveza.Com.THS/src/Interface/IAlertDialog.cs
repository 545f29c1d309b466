/*
 * Contract for a titled alert; the negative button defaults to null.
 */
namespace Lorveza.Com.THS.Interface
{
    public interface IAlertDialog
    {
        void Show(string title, string message, string positiveButton, string negativeButton = null);
    }
}

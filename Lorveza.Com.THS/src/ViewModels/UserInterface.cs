/*
 * Internal UI modes; None is the default zero value.
 */
namespace Lorveza.Com.THS.ViewModels
{
    enum UserInterface
    {
        None,
        IsListingMode,
        IsMessageEditMode,
        IsNotesEditMode,
    }
}

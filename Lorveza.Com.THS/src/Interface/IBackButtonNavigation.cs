/*
 * Contract that toggles a back button's visibility and raises an event when it is tapped.
 */
using System;

namespace Lorveza.Com.THS.Interface
{
    public interface IBackButtonNavigation
    {
        void IsBackButtonVisibile(bool isVisible);

        event EventHandler BackButtonTapped;
    }
}

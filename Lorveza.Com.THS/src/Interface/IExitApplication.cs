/*
 * Contract with one method that ends the running application.
 */
namespace Lorveza.Com.THS.Interface
{
    public interface IExitApplication
    {
        void ExitApp();

    }
}

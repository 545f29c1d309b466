/*
 * Contract returning private and public external storage directory paths as strings.
 */
namespace Lorveza.Com.THS.Interface
{
    public interface IExternalStorage
    {
        string ExternalStoragePrivateDir();

        string ExternalStoragePublicDir();
    }
}

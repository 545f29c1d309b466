/*
 * Pairs a test name with its result as free-form strings, with no validation or behavior.
 */
using Microsoft.AspNetCore.WebUtilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    public class TestItem
    {
        public string TestName { get; set; }
        public string TestResult { get; set; }
    }
}

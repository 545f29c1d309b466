/*
 * Holds two settable strings: an Oromo word and its English word.
 */
namespace Lorveza.Com.THS.Views
{
    public class WordPairs
    {
        public string OromoWord { get; set; }
        public string EnglishWord { get; set; }
    }
}

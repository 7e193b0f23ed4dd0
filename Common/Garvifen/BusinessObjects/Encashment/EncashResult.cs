/*
 * The outcome of a cash collection; Comment says why it failed.
 */
namespace Garvifen.BusinessObjects.Encashment
{
    public class EncashResult
    {
        public bool Result { get; set; }
        public string Comment { get; set; }
    }
}

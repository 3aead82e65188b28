/*
 * Pairs a data string with a URL string; both start null and accept any value unchecked.
 */
namespace Elralia.Logger
{
    public class QueueData
    {


        string _strData;
         string _strUrl;

        public string Data { get => _strData; set => _strData = value; }
        public string Url { get => _strUrl; set => _strUrl = value; }
    }
}

namespace Bralera.Models
{
    /// <summary>A result list answered as {"data": …}.</summary>
    public class codeResult<T>
    {
        public codeResult(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}

namespace Quavoto
{
    /// <summary>
    /// What NetworkRequests.PostRequest sends; it reads url, data and token through dynamic binding.
    /// </summary>
    public class PostRequestMessages<T1, T2, T3>
    {
        public T1 url;
        public T2 data;
        public T3 token;

        public PostRequestMessages(T1 url, T2 data, T3 token)
        {
            this.url = url;
            this.data = data;
            this.token = token;
        }
    }
}

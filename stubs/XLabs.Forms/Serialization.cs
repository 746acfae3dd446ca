// Stand-in for the XLabs.Serialization namespace: the app only imports it (OrderPageViewModel), so it
// holds just the serializer interface that namespace is known for, unimplemented here.
namespace XLabs.Serialization
{
    public interface IJsonSerializer
    {
        string Serialize<T>(T obj);
        T Deserialize<T>(string data);
    }
}

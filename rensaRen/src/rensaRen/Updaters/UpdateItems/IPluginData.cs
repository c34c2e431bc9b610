/*
 * Plugin description held as settable strings, including its version and target product.
 */
namespace rensaRen.Updaters.UpdateItems
{
    public interface IPluginData
    {
        string Name { get; set; }
        string LocalName { get; set; }
        string AvailProductExternalVersion { get; set; }
        string ProductFor { get; set; }
        string Version { get; set; }
    }
}

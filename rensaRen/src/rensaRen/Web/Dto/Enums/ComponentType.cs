/*
 * Component kinds; members take implicit values from zero in declaration order, so reordering them
 * changes their values.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum ComponentType
    {
        AutoUpdater, 
        Configurator, 
        Data, 
        ExtAutocadDlls, 
        ExtRevitDlls, 
        ExtRengaDlls, 
        DwgBase, 
        WebInstaller, 
        LicenseServer,
        ExtGeneralFiles
    }
}

/*
 * Three named responses to a storage device selector event.
 */
namespace DorroTia
{
    public enum StorageDeviceSelectorEventResponse
    {
        None,
        Prompt,
        Force
    }
}

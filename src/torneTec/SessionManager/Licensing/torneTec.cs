/*
 * Two enums naming a container's location (local or LAN) and its type (dongle or act).
 */
namespace torneTec.SessionManager.Licensing
{
  internal enum CmContainerLocation
  {
    Local = 0,

    Lan = 1,
  }

  internal enum CmContainerType
  {
    Dongle = 0,

    Act = 1,
  }
}

/*
 * Exposes network settings: Set or Dhcp change them, returning a success flag; SettingsChanged
 * reports NetInfo.
 */
using System;
using System.Threading.Tasks;

namespace Registrator.UI.Services
{
  public interface INetworkService
  {
    NetInfo NetInfo { get; }
    Task<bool> Set(string ip, string gateway, string mask, string dns);
    Task<bool> Dhcp(bool enable);
    void ShowNetworkSettings();
    event EventHandler<NetInfo> SettingsChanged;
  }
}

/*
 * Shows a permissions screen that requests the app's required permissions one at a time and hands
 * control back through the SetMainPage callback once all of them are granted. A static constructor
 * fixes the required list per platform: on Android 13 and above only the Bluetooth permission is
 * listed, and elsewhere storage write is listed too. Each grant command picks its entry from that
 * list and passes it to OnGrantPermission, which requests it and raises bindable flags on the
 * page, since the page is its own binding context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using AsyncAwaitBestPractices.MVVM;
using CymeNia.Logging;
using System.Windows.Input;
using BelneNor.Resources.Translations;

namespace BelneNor.Pages;
public partial class PermissionsPage : BaseContentPage
{
  public delegate Task SetMainPage();

  class AppPermission
  {
    public BasePermission Permission { get; }

    public string Rationale { get; }

    public AppPermission(BasePermission permission, string rationale)
    {
      Permission = permission;
      Rationale = rationale;
    }
  }
  ICommand _grantStoragePermissionCommand;

  public ICommand GrantStoragePermissionCommand =>
    _grantStoragePermissionCommand ??= new AsyncCommand(async () => await OnGrantPermission(_permissions.First(p => p.Permission.GetType() == typeof(StorageWrite))), onException: (ex) => ProxyLogger.Instance.Error(GetType(), ex, "Error when granting storage write permission."));

  ICommand _grantLocationPermissionCommand;

  public ICommand GrantLocationPermissionCommand =>
    _grantLocationPermissionCommand ??= new AsyncCommand(async () => await OnGrantPermission(_permissions.First(p => p.Permission == PermissionHelper.BluetoothPermission)), onException: (ex) => ProxyLogger.Instance.Error(GetType(), ex, "Error when granting location permission."));

  bool _hasStoragePermission;
  public bool HasStoragePermission
  {
    get { return _hasStoragePermission; }
    set
    {
      if (_hasStoragePermission != value)
      {
        _hasStoragePermission = value;
        OnPropertyChanged(nameof(HasStoragePermission));
      }
    }
  }

  public string PermissionsPageLocationWarning =>
      Common.IsELMLite
    ? AppResource.ELMLite_PermissionsPage_LocationWarning
    : AppResource.PermissionsPage_LocationWarning;

  public string PermissionsPageTitle =>
      Common.IsELMLite
    ? "Lite_PermissionsPage_Title".Localize()
    : "PermissionsPage_Title".Localize();

  public Color AppBarColor =>
    Common.IsELMLite
    ? (Color)Application.Current.Resources["ELMLiteAppBarColor"]
    : (Color)Application.Current.Resources["AppBarColor"];

  public string PermissionsPageStorageWarning =>
      Common.IsELMLite
    ? "Lite_PermissionsPage_StorageWarning".Localize()
    : "PermissionsPage_StorageWarning".Localize();

  bool _hasUserDeniedStoragePermission;
  public bool HasUserDeniedStoragePermission
  {
    get => _hasUserDeniedStoragePermission;
    private set
    {
      if (_hasUserDeniedStoragePermission != value)
      {
        _hasUserDeniedStoragePermission = value;
        OnPropertyChanged(nameof(HasUserDeniedStoragePermission));
      }
    }
  }

  bool _hasLocationPermission;
  public bool HasLocationPermission
  {
    get { return _hasLocationPermission; }
    set
    {
      if (_hasLocationPermission != value)
      {
        _hasLocationPermission = value;
        OnPropertyChanged(nameof(HasLocationPermission));
      }
    }
  }

  bool _hasUserDeniedLocationPermission;
  public bool HasUserDeniedLocationPermission
  {
    get => _hasUserDeniedLocationPermission;
    private set
    {
      if (_hasUserDeniedLocationPermission != value)
      {
        _hasUserDeniedLocationPermission = value;
        OnPropertyChanged(nameof(HasUserDeniedLocationPermission));
      }
    }
  }

  /// <summary>
  /// Shared by every instance and by the static check, and filled once by the static constructor.
  /// </summary>
  static readonly AppPermission[] _permissions;
  static PermissionsPage()
  {
    if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
    {
      _permissions = [
        new(
          PermissionHelper.BluetoothPermission,
          "PermissionsPage_PermissionLocationDetail".Localize()
          )
      ];
    }
    else
    {
      _permissions = [
        new(
          new StorageWrite(),
          "Required to view and manage files".Localize()
          ),
        new(
          PermissionHelper.BluetoothPermission,
          "PermissionsPage_PermissionLocationDetail".Localize()
          )
      ];
    }
  }

  SetMainPage _setMainPage;
  public PermissionsPage(SetMainPage setMainPage)
  {
    _setMainPage = setMainPage;
    // On Android 13 and above storage write is left out of the list, so its flag starts as granted
    // to match; elsewhere it starts false.
    HasStoragePermission = DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13;
    // The flag is set before the bindings attach, so they read the initial value.
    InitializeComponent();
    BindingContext = this;
  }

  public static async Task<bool> CheckIfAppHasAllPermissions()
  {
    // Goes in list order and stops at the first status other than Granted; an empty list would
    // give true.
    foreach (var permission in _permissions)
    {
      if (await PermissionHelper.GetPermissionStatus(permission.Permission) != PermissionStatus.Granted)
      {
        return false;
      }
    }
    return true;
  }

  async Task OnGrantPermission(AppPermission permission)
  {
    try
    {
      if (await PermissionHelper.RequestPermission(permission.Permission, permission.Rationale))
      {
        // After a grant the whole list is checked again. For example, if storage is granted while
        // Bluetooth is still pending, only HasStoragePermission turns true and the page stays.
        if (await CheckIfAppHasAllPermissions())
        {
          await _setMainPage?.Invoke();
        }
        else if(permission.Permission.GetType() == typeof(StorageWrite))
        {
          HasStoragePermission = true;
        }
        else if(permission.Permission == PermissionHelper.BluetoothPermission)
        {
          HasLocationPermission = true;
        }
      }
      else
      {
        // A refusal only raises the matching denied flag; its setter is private and this page
        // never sets it back to false.
        if (permission.Permission.GetType() == typeof(StorageWrite))
        {
          HasUserDeniedStoragePermission = true;
        }
        else if (permission.Permission == PermissionHelper.BluetoothPermission)
        {
          HasUserDeniedLocationPermission = true;
        }
      }
    }
    catch (Exception e)
    {
      // The exception is logged and not rethrown, so the command's onException handler never
      // receives it; the loading spinner is hidden here instead.
      ProxyLogger.Instance.Error(GetType(), e, "Error occurred while trying to get app permissions from the user.");
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }
}

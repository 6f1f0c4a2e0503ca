namespace weldeLix.Services.Registration
{
  /// <summary>
  /// Configuration of the device registration, kept by RegistrationManager.ConfigRegister
  /// </summary>
  public interface IRegisterConfig
  {
  }
}

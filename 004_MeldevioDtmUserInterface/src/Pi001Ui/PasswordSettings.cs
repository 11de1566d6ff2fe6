using Meldevio.Device.Dtm;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    /// <summary>
    /// The write-protection password as entered, and whether the device is protected.
    /// </summary>
    public class PasswordSettings
    {
        public PasswordInput Password { get; } = new PasswordInput { Value = 123u };

        public bool IsPasswordEnabled { get; set; }
    }
}

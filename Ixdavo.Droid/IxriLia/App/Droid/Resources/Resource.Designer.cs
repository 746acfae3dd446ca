// The Resource class that the Android build generates from Resources/ (aapt ids, one per
// resource the Droid code or its attributes name). Kept by hand here, as no Android build runs.
namespace IxriLia.App.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ixdavo = 0x7f020000;
        }

        public partial class Id
        {
            public const int videoview = 0x7f070000;
        }

        public partial class Layout
        {
            public const int NativeSplashscreen = 0x7f040000;
            public const int TabLayout = 0x7f040001;
            public const int Toolbar = 0x7f040002;
        }

        public partial class Mipmap
        {
            public const int ic_launcher = 0x7f030000;
            public const int ic_launcher_ixdavo = 0x7f030001;
            public const int ic_launcher_round = 0x7f030002;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f0b0000;
            public const int Theme_Splash = 0x7f0b0001;
        }
    }
}

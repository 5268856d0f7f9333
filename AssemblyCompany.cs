// Every assembly of LormeMex names its maker: LormeMexInstaller.RegisterProvider stores it as Manufacturer.
[assembly: System.Reflection.AssemblyCompany(LormeMex.Constants.CompanyName)]

// Namespaces that files of this part import without using any type from them; declared here so
// the imports resolve.
namespace IxvoTra.Threading { }
namespace ElbeRen.Extentions { }
namespace ElbeRen.GUI.Dialogs { }
namespace ElbeRen.FloatMatrix { }
namespace ElbeRen.HelperClasses { }
namespace LanviZa.Extentions { }
namespace WebServices.Services { }
namespace Norrotra.Bririno.DAL { }
namespace DeviceLib.PCTimer { }
namespace ImageProcessing.FastFourierTransform { }
namespace ImageProcessing.Enhancement { }
namespace ImageProcessing.Objects { }
namespace Imbada.Die.DeviceLib { }
namespace Imbada.Dice.MicroscopeGui.AppForms { }
namespace Imbada.Dice.MicroscopeGui.App.Forms { }
namespace App.Interfaces { }

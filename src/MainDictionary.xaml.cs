using System.Windows.Controls;
using Gauge = ActiproSoftware.Windows.Controls.Gauge;
using Docking = ActiproSoftware.Windows.Controls.Docking;

public partial class Main : System.Windows.ResourceDictionary {

}

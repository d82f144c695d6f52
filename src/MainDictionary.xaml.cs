using System.Windows.Controls;
using Gauge = ActiproSoftware.Windows.Controls.Gauge;

public partial class Main : System.Windows.ResourceDictionary {

}

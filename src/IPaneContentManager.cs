/*
 * Defines a contract whose implementers supply a MenuController and an IDialogManager on request.
 */
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;

namespace Torrimex.Obdatra.ServerStatusTracking
{
    public interface IPaneContentManager
    {
        MenuController GetMenuController();
        IDialogManager GetDialogManager();
    }
}

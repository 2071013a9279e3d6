/*
 * Integer codes for the belt's flow direction; ConveyorBelt3D sizes the belt and scan area the
 * same for both X codes and for both Y codes.
 */
namespace TOFViewer
{
    public class FlowDefinitions
    {
        //
        //          Here we define the available class constants
        //
        public const int FLOW_BELT_DIRECTION_POSITIVE_X = 1;
        public const int FLOW_BELT_DIRECTION_NEGATIVE_X = 2;
        public const int FLOW_BELT_DIRECTION_POSITIVE_Y = 3;
        public const int FLOW_BELT_DIRECTION_NEGATIVE_Y = 4;
    }
}

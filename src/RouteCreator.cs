/*
 * Builds train routes between signals from the track topology. CreateTempRoutes first walks
 * RightNodes depth-first from each starting node and records every complete path with the switch
 * positions it needs. Each path is then scanned forward and backward, and is cut at each signal
 * standing between two adjacent devices into signal-to-signal routes. A route still open at the
 * end of a path closes at a signal found by GetBlockSignal. Repeated start/end pairs are kept
 * once, and the routes are sorted and renumbered. CreateRoutes needs the three-argument
 * constructor, because the scans read the node list and both signal maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;

namespace 线路绘图工具
{
    public class RouteCreator
    {
        #region 成员
        /// <summary>
        /// 参与生成列车进路的拓扑节点
        /// </summary>
        private List<TopolotyNode> topoNodes_;
        /// <summary>
        /// 信号机保护区段map
        /// </summary>
        private Dictionary<Signal, Device> protectMap_;
        /// <summary>
        /// 信号机防护区段map
        /// </summary>
        private Dictionary<Signal, Device> preMap_;
        /// <summary>
        /// Scratch path for the depth-first search in SearchLines. Devices are pushed on the way
        /// down and popped on the way back, and InSwitches and SwitchPositions stay index-aligned.
        /// </summary>
        private Route lineRoute_ = new Route();
        /// <summary>
        /// Every complete path found by SearchLines, each a snapshot copy of lineRoute_. Both scan
        /// passes read their input from here.
        /// </summary>
        private List<Route> lineRoutes_ = new List<Route>();

        /// <summary>
        /// Save writes only this public list, each item as a Route element. The private fields are
        /// not serialized.
        /// </summary>
        [XmlElement("Route", typeof(Route))]
        public List<Route> routes_ = new List<Route>();
        #endregion

        #region 构造函数
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. An instance made this way has a
        /// null node list and null signal maps, which CreateRoutes reads.
        /// </summary>
        public RouteCreator(){}

        /// <summary>
        /// The list and both maps are stored as given, not copied. GetBetweenSignal and
        /// GetBlockSignal look signals up in preMap_ and protectMap_ together.
        /// </summary>
        public RouteCreator(List<TopolotyNode> topoNodes, Dictionary<Signal, Device> signalMap, Dictionary<Signal, Device> signalPreMap)
        {
            topoNodes_ = topoNodes;
            protectMap_ = signalMap;
            preMap_ = signalPreMap;
        }
        #endregion

        #region 方法
        #region 内部方法
        /// <summary>
        /// The order matters: both scans read lineRoutes_, which only CreateTempRoutes fills. The
        /// provisional IDs from FinishTempRoute are then replaced by each route's position after
        /// sorting with Route's default ordering.
        /// </summary>
        internal void CreateRoutes()
        {
            CreateTempRoutes();
            CreateUpwardRoutes();

            CreateDownwardRoutes();

            routes_.Sort();
            for (int i = 0; i < routes_.Count; ++i)
                routes_[i].ID = i;
        }

        /// <summary>
        /// 单向行线中创建下行进路
        /// </summary>
        private void CreateDownwardRoutes()
        {
            // Mirror of CreateUpwardRoutes that walks each path from its last device to its first.
            // The higher index is passed as the preMap_ side of GetBetweenSignal, so only signals
            // facing toward lower indices are found.
            foreach (var lineRoute in lineRoutes_)
            {
                List<Device> lineDevices = lineRoute.InSections;
                // Starting one before the end makes iStart the last device. A path with fewer than
                // two devices never enters the loop.
                int iIncomming = lineDevices.Count - 2;
                int signalCount = 0;
                Route tempRoute = null;
                while (iIncomming >= 0)
                {
                    int iStart = iIncomming + 1;
                    Signal startSignal = GetBetweenSignal(lineDevices[iStart], lineDevices[iIncomming]);
                    if (startSignal != null)
                    {
                        ++signalCount;
                        if (signalCount == 1)//第一次碰到
                            tempRoute = CreateTempRoute(lineDevices, iIncomming, iStart, startSignal, lineRoute);
                        else if (signalCount == 2)//第二次碰到
                        {
                            FinishTempRoute(lineDevices, iIncomming, tempRoute, startSignal);
                            tempRoute = CreateTempRoute(lineDevices, iIncomming, iStart, startSignal, lineRoute);
                            signalCount = 1;
                        }
                    }
                    else if (signalCount == 1 && tempRoute != null)
                    {
                        tempRoute.InSections.Add(lineDevices[iIncomming]);
                        HandleSwitchInRoute(lineRoute, tempRoute, lineDevices[iIncomming]);
                    }
                    --iIncomming;
                }

                // A route still open at the path's start closes at the signal GetBlockSignal finds
                // for lineDevices[0]. Passing Count as the index adds no leaving section, and a
                // null signal leaves the route unrecorded.
                if (signalCount == 1 && tempRoute != null)
                {
                    Signal endSignal = GetBlockSignal(lineDevices[0]);
                    FinishTempRoute(lineDevices, lineDevices.Count, tempRoute, endSignal);
                }
            }
        }

        /// <summary>
        /// 调试列出进路信息
        /// </summary>
        private void DebugOutRoutes()
        {
            // Writes one debug line per route. The switch loop reads SwitchPositions at each
            // InSwitches index, so it relies on the two lists being aligned.
            foreach (Route route in routes_)
            {
                Debug.Write("Route: "+route.StartSignal.Name+" "+route.EndSignal.Name+" Incomming:");
                foreach (Device device in route.IncomingSections)
                    Debug.Write(device.Name + " ");
                Debug.Write("In: ");
                foreach (Device device in route.InSections)
                    Debug.Write(device.Name + " ");
                Debug.Write("Leaving: ");
                foreach (Device device in route.LeavingSections)
                    Debug.Write(device.Name + " ");
                Debug.Write("Switches: ");
                for (int i = 0; i < route.InSwitches.Count; ++i)
                    Debug.Write(route.InSwitches[i].Name + " " + route.SwitchPositions[i].ToString() + " ");
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// 单向的路径中创建上行进路
        /// </summary>
        private void CreateUpwardRoutes()
        {
            foreach (var lineRoute in lineRoutes_)
            {
                List<Device> lineDevices = lineRoute.InSections;
                // A signal lies between lineDevices[iStart] and lineDevices[iIncomming] when it
                // has the first as its preMap_ device and the second as its protectMap_ device.
                int iIncomming = 1;
                int signalCount = 0;
                Route tempRoute = null;
                // Example: for path A B C D E with signal S1 between A and B and S2 between C and
                // D, step 1 opens S1 with incoming A and in B. Step 2 adds C. Step 3 closes S1→S2
                // with leaving D and opens S2 with incoming C and in D. Step 4 adds E, and after
                // the loop S2 ends at E's block signal.
                while (iIncomming < lineDevices.Count)
                {
                    int iStart = iIncomming - 1;
                    Signal startSignal = GetBetweenSignal(lineDevices[iStart], lineDevices[iIncomming]);
                    if (startSignal != null)
                    {
                        // The first signal opens a route. Each later signal closes the open route
                        // with itself as the end and at once opens the next route from it, so
                        // signalCount is back to 1 after every step.
                        ++signalCount;
                        if (signalCount == 1)//第一次碰到
                            tempRoute = CreateTempRoute(lineDevices, iIncomming, iStart, startSignal, lineRoute);
                        else if (signalCount == 2)//第二次碰到
                        {
                            FinishTempRoute(lineDevices, iIncomming, tempRoute, startSignal);
                            tempRoute = CreateTempRoute(lineDevices, iIncomming, iStart, startSignal, lineRoute);
                            signalCount = 1;
                        }
                    }
                    else if (signalCount == 1 && tempRoute != null)
                    {
                        tempRoute.InSections.Add(lineDevices[iIncomming]);
                        HandleSwitchInRoute(lineRoute, tempRoute, lineDevices[iIncomming]);
                    }
                    ++iIncomming;
                }

                if (signalCount == 1 && tempRoute != null)
                {
                    // Same closing rule as the downward scan, looking up the block signal at the
                    // path's last device.
                    Signal endSignal = GetBlockSignal(lineDevices[lineDevices.Count - 1]);
                    FinishTempRoute(lineDevices, lineDevices.Count, tempRoute, endSignal);
                }
            }
        }

        /// <summary>
        /// Hands the same element list to each route in routes_, in list order.
        /// </summary>
        public void LoadDevices(List<GraphicElement> elements)
        {
            foreach (var route in routes_)
                route.LoadDevices(elements);
        }

        internal void Save(string path)
        {
            // The StreamWriter replaces any existing file at path.
            using (StreamWriter sw = new StreamWriter(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RouteCreator));
                serializer.Serialize(sw, this);
            }
        }
        #endregion

        #region 私有函数
        /// <summary>
        /// 处理进路中的道岔
        /// </summary>
        /// <param name="lineRoute"></param>
        /// <param name="tempRoute"></param>
        /// <param name="device"></param>
        private void HandleSwitchInRoute(Route lineRoute, Route tempRoute, Device device)
        {
            // A switch's position comes from the whole path, where InSwitches and SwitchPositions
            // share indices. Copying both at the same index keeps the route's lists aligned too. A
            // switch listed several times on the path is added once per listing.
            if (device is RailSwitch)
            {
                for (int iSwitch = 0; iSwitch < lineRoute.InSwitches.Count; ++iSwitch)
                {
                    if (lineRoute.InSwitches[iSwitch] == device)
                    {
                        tempRoute.InSwitches.Add(device as RailSwitch);
                        tempRoute.SwitchPositions.Add(lineRoute.SwitchPositions[iSwitch]);
                    }
                }

            }
        }

        /// <summary>
        /// iStart indexes the device just past the end signal. It becomes the leaving section only
        /// when it exists, so Count adds none. A null endSignal leaves the route unrecorded.
        /// </summary>
        private void FinishTempRoute(List<Device> lineDevices, int iStart, Route tempRoute, Signal endSignal)
        {
            if (endSignal != null)
            {
                tempRoute.EndSignal = endSignal;
                if (iStart < lineDevices.Count)
                    tempRoute.LeavingSections.Add(lineDevices[iStart]);
                // Paths that share a stretch produce the same route again. The first route with a
                // given start and end signal wins, and later ones are dropped.
                foreach (var lineRoute in routes_)
                    if (lineRoute.StartSignal == tempRoute.StartSignal &&
                        lineRoute.EndSignal == endSignal)
                        return;
                // Provisional ID; CreateRoutes renumbers every route after sorting.
                tempRoute.ID = routes_.Count;
                // Direction is set only when the start signal faces left; otherwise the Route
                // keeps its existing Direction.
                if (tempRoute.StartSignal.IsLeft)
                    tempRoute.Direction = "DIRUP";
                routes_.Add(tempRoute);
            }
        }

        /// <summary>
        /// Returns a signal whose preMap_ device is the given device and that has no key in
        /// protectMap_. If several match, the first in dictionary enumeration wins. Returns null
        /// when none match.
        /// </summary>
        private Signal GetBlockSignal(Device device)
        {
            foreach (var preSignal in preMap_)
            {
                if (preSignal.Value == device)
                {
                    bool bFound = false;
                    foreach (var protectSignal in protectMap_)
                    {
                        if (protectSignal.Key == preSignal.Key)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                        return preSignal.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Callers pass their own iIncomming as iStart and their iStart as iIncomming. So here
        /// iIncomming indexes the device before the start signal, which becomes the incoming
        /// section, and iStart indexes the first device after it. That device opens InSections and,
        /// if it is a switch, brings its path position along.
        /// </summary>
        private Route CreateTempRoute(List<Device> lineDevices, int iStart, int iIncomming, Signal startSignal, Route lineRoute)
        {
            Route tempRoute = new Route();
            tempRoute.StartSignal = startSignal;
            tempRoute.IncomingSections.Add(lineDevices[iIncomming]);
            tempRoute.InSections.Add(lineDevices[iStart]);
            HandleSwitchInRoute(lineRoute, tempRoute, lineDevices[iStart]);
            return tempRoute;
        }

        /// <summary>
        /// Finds a signal that has preDevice in preMap_ and protectDevice in protectMap_. Swapping
        /// the arguments therefore selects the opposite travel direction. Returns null when no
        /// signal matches both devices.
        /// </summary>
        private Signal GetBetweenSignal(Device preDevice, Device protectDevice)
        {
            foreach (var preSignal in preMap_)
            {
                if (preSignal.Value == preDevice)
                {
                    foreach (var protectSignal in protectMap_)
                    {
                        if (protectSignal.Value == protectDevice &&
                            preSignal.Key == protectSignal.Key)
                            return preSignal.Key;
                    }
                }
            }
            return null;
        }

        private void CreateTempRoutes()
        {
            // Each node for which isEndNode(true) holds starts its own depth-first search.
            foreach (var node in topoNodes_)
            {
                if (node.isEndNode(true))
                {
                    SearchLines(node);
                    // SearchLines pops every device it pushes except the start node's own, so the
                    // scratch lists are cleared before the next start node.
                    lineRoute_.InSections.Clear();
                    lineRoute_.InSwitches.Clear();
                    lineRoute_.SwitchPositions.Clear();
                }
            }
        }

        /// <summary>
        /// 用于列出所有路径信息，调试用
        /// </summary>
        private void DebugOutTempRoutes()
        {
            foreach (var lineRoute in lineRoutes_)
            {
                Debug.Write("Route: ");
                foreach (Device device in lineRoute.InSections)
                    Debug.Write(device.Name + " ");
                Debug.WriteLine("");
                Debug.Write("Switches: ");
                foreach (RailSwitch switcher in lineRoute.InSwitches)
                    Debug.Write(switcher.Name + " ");
                Debug.WriteLine("");
                Debug.Write("Switch position: ");
                foreach (RailSwitch.SwitchPosition position in lineRoute.SwitchPositions)
                    Debug.Write(position.ToString() + " ");
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// 从起点开始不停找到右节点直到目标节点，创建线路
        /// </summary>
        /// <param name="startNode"></param>
        private void SearchLines(TopolotyNode startNode)
        {
            // Pushes this node's device. At a node where isEndNode(false) holds, the whole scratch
            // path is copied into a new Route; otherwise each right neighbour is explored in turn.
            lineRoute_.InSections.Add(startNode.NodeDevice);
            if (startNode.isEndNode(false))
            {
                Route lineRoute = new Route();
                lineRoute.InSections.AddRange(lineRoute_.InSections);
                lineRoute.InSwitches.AddRange(lineRoute_.InSwitches);
                lineRoute.SwitchPositions.AddRange(lineRoute_.SwitchPositions);
                lineRoutes_.Add(lineRoute);
            }
            else
            {
                // i counts right neighbours so HandleSwitchInLine can tell the first branch from
                // the others.
                int i = 0;
                foreach (var node in startNode.RightNodes)
                {
                    // For a switch, the switch and its position are pushed before each branch and
                    // popped after it, keeping InSwitches and SwitchPositions aligned.
                    if (startNode.NodeDevice is RailSwitch)
                    {
                        lineRoute_.InSwitches.Add(startNode.NodeDevice as RailSwitch);
                        HandleSwitchInLine(startNode, i);
                    }
                    SearchLines(node);
                    if (startNode.NodeDevice is RailSwitch)
                    {
                        if (lineRoute_.InSwitches.Count > 0)
                        {
                            lineRoute_.InSwitches.RemoveAt(lineRoute_.InSwitches.Count - 1);
                            lineRoute_.SwitchPositions.RemoveAt(lineRoute_.SwitchPositions.Count - 1);
                        }
                    }
                    // Every call leaves its own device on the stack, and the parent removes it
                    // here. For A→B→C, C is removed in B's loop and B in A's loop, while A stays
                    // until CreateTempRoutes clears it.
                    lineRoute_.InSections.RemoveAt(lineRoute_.InSections.Count - 1);
                    ++i;
                }
            }
        }

        /// <summary>
        /// A switch that is not IsLeft takes its position from the branch index: the first right
        /// neighbour is normal and any other is reverse. An IsLeft switch gives every right branch
        /// the same position, decided by where the path came from.
        /// </summary>
        private void HandleSwitchInLine(TopolotyNode startNode, int i)
        {
            RailSwitch railSwitch = startNode.NodeDevice as RailSwitch;
            if (!railSwitch.IsLeft)
                lineRoute_.SwitchPositions.Add(i == 0 ? RailSwitch.SwitchPosition.PosNormal : RailSwitch.SwitchPosition.PosReverse);
            else
            {
                // InSections ends with the switch itself here, so Count - 2 is the device the path
                // arrived from. If that device is LeftNodes[0]'s, the position is normal;
                // otherwise it is reverse.
                if (startNode.LeftNodes[0].NodeDevice == lineRoute_.InSections[lineRoute_.InSections.Count - 2])
                    lineRoute_.SwitchPositions.Add(RailSwitch.SwitchPosition.PosNormal);
                else
                    lineRoute_.SwitchPositions.Add(RailSwitch.SwitchPosition.PosReverse);
            }
        }
        #endregion
        #endregion
    }
}

/*
 * Registers a pair of conversions between the proxy and service versions of
 * MultipleInstanceSimulationState with the DSS transform base. Registration runs from the static
 * constructor. Each conversion ignores its argument and returns one static instance of the target
 * type, built when the class loads.
 */
using Microsoft.Dss.Core.Transforms;
using Microsoft.Dss.Core.Attributes;
using dssp = Microsoft.Dss.Core.DsspHttp;

using NormeNo.MultipleInstanceSimulation.Proxy;

namespace Dss.Transforms.TransformMultipleInstanceSimulation
{
    public class Transforms : TransformBase
    {
        /// <summary>
        /// Runs Register before any static member is first used, so both conversions are registered
        /// before either is called.
        /// </summary>
        static Transforms()
        {

            Register();
        }
        public static void Register()
        {
        AddProxyTransform(typeof(MultipleInstanceSimulationState), new Transform(NormeNo_MultipleInstanceSimulation_Proxy_MultipleInstanceSimulationState_TO_NormeNo_MultipleInstanceSimulation_MultipleInstanceSimulationState));
        AddSourceTransform(typeof(NormeNo.MultipleInstanceSimulation.MultipleInstanceSimulationState), new Transform(NormeNo_MultipleInstanceSimulation_MultipleInstanceSimulationState_TO_NormeNo_MultipleInstanceSimulation_Proxy_MultipleInstanceSimulationState));
        }

        
        /// <summary>
        /// Each object is created once and shared, so every call returns the same object and
        /// changes to it appear in later results.
        /// </summary>
        private static MultipleInstanceSimulationState _cachedInstance0 = new MultipleInstanceSimulationState();
        private static NormeNo.MultipleInstanceSimulation.MultipleInstanceSimulationState _cachedInstance = new NormeNo.MultipleInstanceSimulation.MultipleInstanceSimulationState();
        
        public static object NormeNo_MultipleInstanceSimulation_Proxy_MultipleInstanceSimulationState_TO_NormeNo_MultipleInstanceSimulation_MultipleInstanceSimulationState(object transformFrom)
        {
            return _cachedInstance;
        }
        public static object NormeNo_MultipleInstanceSimulation_MultipleInstanceSimulationState_TO_NormeNo_MultipleInstanceSimulation_Proxy_MultipleInstanceSimulationState(object transformFrom)
        {
            return _cachedInstance0;
        }
    }
}

/*
 * Registers two state transforms with the DSS transform base: one keyed by the proxy
 * GetVariableExampleState type that yields the service-side state type, and one keyed by the
 * service type that yields the proxy type. Neither reads its argument; each returns one static
 * instance made when the class loads, so all callers share that object.
 */
namespace Dss.Transforms.TransformGetVariableExample
{
    using Microsoft.Dss.Core.Transforms;
    using Microsoft.Dss.Core.Attributes;
    using NormeNo.GetVariableExample.Proxy;
    using NormeNo.GetVariableExample;


    public class Transforms : TransformBase
    {
        private static NormeNo.GetVariableExample.Proxy.GetVariableExampleState _cachedInstance0 = new NormeNo.GetVariableExample.Proxy.GetVariableExampleState();
        private static NormeNo.GetVariableExample.GetVariableExampleState _cachedInstance = new NormeNo.GetVariableExample.GetVariableExampleState();
        /// <summary>
        /// Runs Register once, the first time this class is used.
        /// </summary>
        static Transforms()
        {
            Register();
        }
        public static void Register()
        {
            AddProxyTransform(typeof(NormeNo.GetVariableExample.Proxy.GetVariableExampleState),
                new Transform(NormeNo_GetVariableExample_Proxy_GetVariableExampleState_TO_NormeNo_GetVariableExample_GetVariableExampleState));
            AddSourceTransform(typeof(NormeNo.GetVariableExample.GetVariableExampleState),
                new Transform(NormeNo_GetVariableExample_GetVariableExampleState_TO_NormeNo_GetVariableExample_Proxy_GetVariableExampleState));
        }

        /// <summary>
        /// Ignores transformFrom, even when null, and returns the same shared service-side instance
        /// on every call.
        /// </summary>
        public static object NormeNo_GetVariableExample_Proxy_GetVariableExampleState_TO_NormeNo_GetVariableExample_GetVariableExampleState(object transformFrom) { return _cachedInstance; }
        public static object NormeNo_GetVariableExample_GetVariableExampleState_TO_NormeNo_GetVariableExample_Proxy_GetVariableExampleState(object transformFrom) { return _cachedInstance0; }
    }
}

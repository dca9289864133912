// Defines the proxy transforms for the RenmeLin service
// Transforms: Form partner state <--> public service data.
// We are using cached instances for now
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.Transforms;
using rrbase = NormeNo.RenmeLin.Proxy;
using rrsvc = NormeNo.RenmeLin;

namespace Dss.Transforms.TransformRenmeLin
{
    /// <summary>
    /// RenmeLin.Transforms
    /// </summary>
    public class Transforms : TransformBase
    {
        static rrbase.RenmeLinState _cachedInstance0 = new rrbase.RenmeLinState();
        static rrsvc.RenmeLinState _cachedInstance = new rrsvc.RenmeLinState();

        static Transforms()
        {
            Register();
        }

        /// <summary>
        /// Static transform constructor
        /// </summary>
        public static void Register()
        {
            AddProxyTransform(typeof(rrbase.RenmeLinState), new Transform(NormeNo_RenmeLin_Proxy_RenmeLinState_TO_NormeNo_RenmeLin_RenmeLinState));

            AddSourceTransform(typeof(rrsvc.RenmeLinState), new Transform(NormeNo_RenmeLin_RenmeLinState_TO_NormeNo_RenmeLin_Proxy_RenmeLinState));
        }

        /// <summary>
        /// NormeNo_RenmeLin_Proxy_RenmeLinState_TO_NormeNo_RenmeLin_RenmeLinState
        /// </summary>
        /// <param name="transformFrom">An object of type 'NormeNo.RenmeLin.Proxy.RenmeLinState' to be converted into type 'NormeNo.RenmeLin.RenmeLinState'</param>
        /// <returns>A converted object containing type 'NormeNo.RenmeLin.RenmeLinState' </returns>
        public static object NormeNo_RenmeLin_Proxy_RenmeLinState_TO_NormeNo_RenmeLin_RenmeLinState(object transformFrom)
        {
            // we are always return the same reference, so we don't have to create a new object everytime
            return _cachedInstance;
        }

        /// <summary>
        /// NormeNo_RenmeLin_RenmeLinState_TO_NormeNo_RenmeLin_Proxy_RenmeLinState
        /// </summary>
        /// <param name="transformFrom">An object of type NormeNo.RenmeLin.RenmeLinState to be converted into type NormeNo.RenmeLin.Proxy.RenmeLinState</param>
        /// <returns>A converted object containing type NormeNo.RenmeLin.Proxy.RenmeLinState </returns>
        public static object NormeNo_RenmeLin_RenmeLinState_TO_NormeNo_RenmeLin_Proxy_RenmeLinState(object transformFrom)
        {
            // we are always return the same reference, so we don't have to create a new object everytime
            return _cachedInstance0;
        }
    }
}

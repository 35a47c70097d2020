// Names by which one part of the program calls classes that stand in another part.
global using PacsInfo = RayAgent.PacsInfo;
global using ProxyManager = RayAgent.ProxyManager;
global using UtilsProxy = FenleVia.Proxies.UtilsProxy;
global using TreeTipProxy = FenleVia.Proxies.TreeTipProxy;
global using SafeClipBoard = DaltaVel.SafeClipBoard;
global using WebApi = FenleVia.WebApi;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// What the socket client's views ask Resources.Load for.
    /// </summary>
    public static class SocketScene
    {
        /// <summary>
        /// "ui/loading_panel": the request spinner LoadingView, with its spinner (ic_loading) and the
        /// plain background it shows instead after a disconnect (ic_bg). Blank art.
        /// </summary>
        public static void Register()
        {
            Resources.Register("ui/loading_panel", () =>
            {
                var panel = new GameObject("loading_panel");
                panel.SetActive(false);
                panel.AddComponent<RectTransform>();
                new GameObject("ic_loading").transform.SetParent(panel.transform, false);
                var bg = new GameObject("ic_bg");
                bg.transform.SetParent(panel.transform, false);
                bg.SetActive(false);
                panel.AddComponent<LoadingView>();
                return panel;
            });
        }
    }
}

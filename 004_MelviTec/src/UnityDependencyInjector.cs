/*
 * Provides one shared Unity container, created lazily on first access, from which
 * AppNotificationManager resolves its instance.
 */
using Unity;

namespace MelviTec
{
    public class UnityDependencyInjector
    {
        private static UnityContainer m_unityContainer;

        public static UnityContainer Container
        {
            get
            {
                if (m_unityContainer == null)
                {
                    m_unityContainer = new UnityContainer();
                }
                return m_unityContainer;
            }
        }
    }
}

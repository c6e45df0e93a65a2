/*
 * Acts as a source node with no input processing: every tick it offers each of its packets
 * downstream as an out proxy carrying the packet's full amount.
 */
namespace JallaDex
{
    public class Ingredients : Node
    {
        public Ingredients()
        {

        }

        protected override bool Init()
        {
            base.Init();
            return true;
        }

        protected override void UpdateOutProxies(float timeDelta)
        {
            for (int i = 0; i < _packets.Count; ++i)
            {
                var proxy = _proxyPool.Take();
                proxy.Init(_packets[i], _packets[i].Amount);
                _outProxies.Add(proxy);
            }
        }
    }
}

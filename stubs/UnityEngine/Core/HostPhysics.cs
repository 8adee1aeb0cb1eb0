// Stand-in only (the engine's part): physics is not simulated, so the host says when two colliders meet.
namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Two solid colliders meet: each object's scripts get OnCollisionEnter with the other's collider.</summary>
        public static void Collide(GameObject a, GameObject b)
        {
            a.SendMessage("OnCollisionEnter", new Collision { collider = b.GetComponent<Collider>() }, SendMessageOptions.DontRequireReceiver);
            b.SendMessage("OnCollisionEnter", new Collision { collider = a.GetComponent<Collider>() }, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>A trigger collider meets another: each object's scripts get OnTriggerEnter with the other's collider.</summary>
        public static void Trigger(GameObject a, GameObject b)
        {
            a.SendMessage("OnTriggerEnter", b.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
            b.SendMessage("OnTriggerEnter", a.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        }
    }
}

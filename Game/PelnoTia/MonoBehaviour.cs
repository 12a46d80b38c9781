namespace PelnoTia
{
    /// <summary>
    /// A behaviour of a networked object: the engine's MonoBehaviour and the object's view.
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public AlneTec.NormerelView normerelView
        {
            get { return GetComponent<AlneTec.NormerelView>(); }
        }
    }
}

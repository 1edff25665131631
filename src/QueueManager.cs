using UnityEngine;

public class QueueManager : MonoBehaviour
{
    # region MONO METHODS

    // Use this for initialization
    void Start ()
    {
		

    }

    // Update is called once per frame
    void Update ()
    {
	
	}

    # endregion

}

/*
 * Builds a demo graph whenever this object is enabled. It instantiates the graph prefab under this
 * transform and gives it three six-sample lines over X -1..1. It then sizes the graph and fits it
 * to the data, assigns axis labels and hooks up gesture handlers before building and showing it.
 * Dragging fills the area of one line at the dragged Y, lifting the finger moves on to the next
 * line, and a tap prints the X and Y values. Disabling the object hides the graph, and the hidden
 * callback destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericGraphTesting : MonoBehaviour
{
    public GameObject GenericGraphPrefab;
    private GameObject GenericGraphInstance;
    public Transform QuadVisual;

    private void OnEnable()
    {
        GenericGraphInstance = (GameObject)Instantiate(GenericGraphPrefab);
        // The rotation is copied before parenting, and the local position is then zeroed so the
        // graph sits on this object.
        GenericGraphInstance.transform.rotation = transform.rotation; 
        GenericGraphInstance.transform.parent = transform;
        GenericGraphInstance.transform.localPosition = Vector3.zero;

        List<Color> lineColors = new List<Color>();
        lineColors.Add(Color.blue);
        lineColors.Add(Color.yellow);
        lineColors.Add(Color.green);

        List<List<float>> TestYValues = new List<List<float>>();

        List<float> firstLineYValues = new List<float>();
        firstLineYValues.Add(0);
        firstLineYValues.Add(1);
        firstLineYValues.Add(0);
        firstLineYValues.Add(-1);
        firstLineYValues.Add(0);
        firstLineYValues.Add(0);
        TestYValues.Add(firstLineYValues);

        List<float> secondLineYValues = new List<float>();
        secondLineYValues.Add(-1.2f);
        secondLineYValues.Add(1.2f);
        secondLineYValues.Add(0);
        secondLineYValues.Add(-1.2f);
        secondLineYValues.Add(1.2f);
        secondLineYValues.Add(0);
        TestYValues.Add(secondLineYValues);


        List<float> thirdLineYValues = new List<float>();
        thirdLineYValues.Add(-1);
        thirdLineYValues.Add(-1);
        thirdLineYValues.Add(0);
        thirdLineYValues.Add(0);
        thirdLineYValues.Add(1);
        thirdLineYValues.Add(1);
        TestYValues.Add(thirdLineYValues);
                
        GenericGraphManager graph = GenericGraphInstance.GetComponent<GenericGraphManager>();
        graph.Initialize(-1, 1, TestYValues, lineColors);
        // FitGraphWidthToXValues later resets the X window. XValueScale 2.5 about the default
        // centre 0.5 gives -0.75..1.75, centre 0 shifts that to -1.25..1.25, and fitting then
        // makes it -1..1.
        graph.YValueScale = 3;
        graph.XValueScale = 2.5f;
        graph.XValueCenter = 0;
        graph.XWorldLength = 13;
        graph.YWorldLength = 6;
        
        // The backdrop quad is the graph's world size plus a 1.5 margin, here 14.5 by 7.5.
        QuadVisual.localScale = new Vector3(graph.XWorldLength + 1.5f, graph.YWorldLength + 1.5f);

        graph.FitGraphHeightToYValues(1f);
        graph.FitGraphWidthToXValues();
        List<float> yLabels = new List<float>();
        yLabels.Add(0);
        yLabels.Add(0.75f);
        yLabels.Add(1);
        yLabels.Add(-1);
        yLabels.Add(-1.2f);
        yLabels.Add(-1.3f);
        graph.YLabelValues = yLabels;

        List<float> xLabels = new List<float>();
        xLabels.Add(-1);
        xLabels.Add(-0.6f);
        xLabels.Add(-0.2f);
        xLabels.Add(0.2f);
        xLabels.Add(0.6f);
        xLabels.Add(1);
        // The value 2 lies outside the fitted window -1..1, so BuildXLabels creates only six label
        // objects.
        xLabels.Add(2);
        graph.XLabelValues = xLabels;

        // Both closures capture this index: drag fills the area for line count, and finger up
        // advances it modulo 3 (0, 1, 2, 0).
        int count = 0;
        graph.onDrag += (DragGesture a, AbstractGraph b) => {
            float YValue;
            RaycastHit hit = new RaycastHit();
            // The handler reads Input.mousePosition and does not use the gesture argument.
            if (graph.GetYValueOfScreenPosition(Input.mousePosition, out YValue, out hit))
            {
                graph.BuildLineArea(count, YValue);
                graph.ShowingLineArea = true;
                for (int i = 0; i < TestYValues.Count; i++)
                {
                    graph.DrawLine(i, false);
                }
            }
        };

        graph.onFingerUp += (FingerUpEvent a) => {
            graph.ShowingLineArea = false;
            count = (count + 1) % TestYValues.Count;
            for (int i = 0; i < TestYValues.Count; i++)
            {
                graph.DrawLine(i, true);
            }
        };

        graph.onTap += (TapGesture a) => {
            Vector2 XandYvalues;
            RaycastHit hit = new RaycastHit();
            if (graph.GetXandYValueOfScreenPosition(Input.mousePosition, out XandYvalues, out hit))
            {
                print(XandYvalues.x + " , " + XandYvalues.y);
            }
        };

        // This works together with the HideGraph call in OnDisable, so the instance is destroyed
        // only from this callback.
        graph.onGraphHidden += () => {
            Destroy(GenericGraphInstance);
        };

        graph.BuildGraph(true);
        graph.ShowGraph(1f);
        // After the graph is shown, it is pushed 0.25 toward negative local z.
        GenericGraphInstance.transform.localPosition += new Vector3(0, 0, -0.25f);
    }
    private void OnDisable()
    {
        // A destroyed Unity object compares equal to null, so once the hidden callback has
        // destroyed the instance, this check skips hiding it again.
        if (GenericGraphInstance != null)
        {
            GenericGraphInstance.GetComponent<GenericGraphManager>().HideGraph(1f);
        }        
    }
}

/*
 * Groups a Transform with two GridGenerator.GridSquare values, i and f.
 */
using UnityEngine;
struct PathStructQueue
{
    public Transform trans;
    public GridGenerator.GridSquare i;
    public GridGenerator.GridSquare f;
}

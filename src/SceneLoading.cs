/*
 * Moves HBD linearly to the world position of Destination over 2 seconds once the scene starts,
 * then sets complete so other code can poll for the end of the move.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoading : MonoBehaviour
{
    public Transform HBD;
    public Transform Destination;
    Vector3 startPosition, destinationPosition;

    public bool complete
    {
        get;
        private set;
    }

    void Start()
    {
        startPosition = HBD.position;
        destinationPosition = Destination.position;
        HBD.DOMove(destinationPosition, 2).SetEase(Ease.Linear).OnComplete(OnMoveComplete);
    }

    private void OnMoveComplete()
    {
        complete = true;
    }
}

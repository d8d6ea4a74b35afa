/*
 * Builds and edits a timing grid of gridLength steps laid across gridWorldWidth, with a draggable
 * handle for each inner step and a toggle for each step on every child track. Handle positions
 * come from the groove curve shared with the music manager: a handle sits at curve(handleId /
 * gridLength) * gridLength steps. Adding, dragging or removing curve keys therefore shifts where
 * steps fall in time. After each curve edit, RefreshTangents makes the curve linear between keys,
 * and RefreshHandlePositions moves the handles and the line renderer. Changing the beat count or
 * subdivision destroys and rebuilds the grid, and four stored grooves can be blended by a 2D
 * coordinate into new curve keys.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class GridEditor : MonoBehaviour
{
    [Header("General")]
    public int targetFrameRate = 120;

    [Header("Grid")]
    public int gridLength = 16;
    public float gridWorldWidth = 18f;
    public Vector3 gridWorldOffset = new Vector3(0f, 4.5f, -1f);

    [Header("Refs")]
    public MusicManager musicManager;
    public InputField tempoDisplay;
    public InputField beatCountDisplay;
    public InputField beatSubdivDisplay;

    [Header("Prefabs")]
    public GridHandle gridHandlePrefab;
    public GridToggle gridTogglePrefab;
    public GameObject firstHandle;
    public GameObject lastHandle;

    [Header("Runtime")]
    public Groove[] grooves = new Groove[4];

    /// <summary>
    /// Awake derives beatSubdiv by integer division, for example 16 / 4 = 4, while gridLength keeps
    /// its inspector value until the first rebuild sets it to beatCount * beatSubdiv.
    /// </summary>
    private int beatSubdiv = 4;
    private int beatCount = 4;

    LineRenderer lineRenderer;
    GridHandle[] gridHandles;
    GridTrack[] gridTracks;
    /// <summary>
    /// Holds gridLength + 1 points. The two ends stay at 0 and gridWorldWidth, and the inner points
    /// follow the handles.
    /// </summary>
    Vector3[] lineRendererPositions;

    /// <summary>
    /// Static, so every instance shares it; Update sets it back to None whenever the left mouse
    /// button is released.
    /// </summary>
    public static CurrentAction currentAction = CurrentAction.None;

    /// <summary>
    /// The curve lives on the music manager, so edits here change playback. Key times are step
    /// fractions, and key values are fractions of the grid width.
    /// </summary>
    public AnimationCurve GridCurve { get { return musicManager.grooveCurve; } set { musicManager.grooveCurve = value; } }
    /// <summary>
    /// Redraws handles only when the mode actually flips, so the repeated calls from
    /// InterpolateGrooves redraw at most once.
    /// </summary>
    public void SetInterpolateMode(bool _value)
    { 
        if(InterpolateMode != _value)
        {
            InterpolateMode = _value;
            foreach(var h in gridHandles)
            {
                h.UpdateVisual();
            }
        }
    }
    public bool InterpolateMode;

    private void Awake()
    {
        // A negative value leaves Unity's frame rate setting as it is.
        if(targetFrameRate >= 0)
        {
            Application.targetFrameRate = targetFrameRate;
        }

        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
        Shader.SetGlobalFloat("_BaseScale", 1f);

        beatCount = musicManager.grooveGridLength;
        beatSubdiv = gridLength / beatCount;

        CreateGrid(false);
    }

    #region Grid layout creation
    public static float s_generalScale = 1f;
    public AnimationCurve objectNumberToScale;

    void CreateGrid(bool _forceRegroove)
    {
        // Looked up by total step count, which equals gridLength after any rebuild.
        s_generalScale = objectNumberToScale.Evaluate(beatCount*beatSubdiv);
        Shader.SetGlobalFloat("_BaseScale", 1f);

        // Handles exist only for inner steps 1..gridLength-1, because steps 0 and gridLength are
        // fixed ends; handle id i is stored at index i-1.
        gridHandles = new GridHandle[gridLength - 1];
        for (int i = 1; i < gridLength; i++)
        {
            var wp = GridToWorld(i);
            var go = Instantiate(gridHandlePrefab, transform);
            go.transform.localPosition = wp;
            go.editor = this;
            go.handleId = i;
            gridHandles[i - 1] = go;
        }

        lineRendererPositions = new Vector3[gridLength + 1];
        lineRendererPositions[0] = Vector3.zero;
        lineRendererPositions[gridLength] = Vector3.right * gridWorldWidth;
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = gridLength + 1;

        // toggles
        gridTracks = GetComponentsInChildren<GridTrack>();
        for (int i = 0; i < gridTracks.Length; i++)
        {
            gridTracks[i].gridEditor = this;
            gridTracks[i].musicManager = musicManager;

            GridToggle[] toggles = new GridToggle[gridLength];

            // The toggle for step 0 is parented to firstHandle rather than to a grid handle, so
            // the curve never moves it.
            var go = Instantiate(gridTogglePrefab, firstHandle.transform);
            go.transform.position = new Vector3(firstHandle.transform.position.x, gridTracks[i].transform.position.y, gridWorldOffset.z);
            go.track = gridTracks[i];
            go.beatValue = 0;
            go.SetBaseScale(4f);
            go.SetTimeRatio(0f);
            toggles[0] = go;

            for (int j = 0; j < gridHandles.Length; j++)
            {
                var g = Instantiate(gridTogglePrefab, gridHandles[j].transform);
                g.transform.position = new Vector3(gridHandles[j].transform.position.x, gridTracks[i].transform.position.y, gridWorldOffset.z);
                g.track = gridTracks[i];
                // Converts a step to beats as handleId * beats / steps: with 4 beats over 16
                // steps, handle 6 gets 6 * 4/16 = 3/2.
                g.beatValue = ((fract)gridHandles[j].handleId * ((fract)(musicManager.grooveGridLength) / (fract)gridLength)).simplified;
                toggles[j + 1] = g;
            }

            gridTracks[i].toggles = toggles;
        }

        //collect toggles on all grid editor handles
        foreach (var h in gridHandles)
        {
            // Runs only after every track has created its toggles under the handles.
            h.CollectToggles();
        }

        for(int i = 0; i < grooves.Length; i++)
        {
            // Presets are rebuilt from the current curve on any forced rebuild, or when a preset
            // is missing or empty; otherwise presets set in the inspector are kept.
            if(_forceRegroove || grooves[i] == null || grooves[i].groovePoints == null || grooves[i].groovePoints.Length == 0)
            {
                grooves[i] = new Groove();
                grooves[i].groovePoints = new Groove.GroovePoint[gridHandles.Length];

                for(int j = 0; j < grooves[i].groovePoints.Length; j++)
                {
                    // GroovePoint is a struct, so indexing the array writes into it in place;
                    // active stays false.
                    grooves[i].groovePoints[j].value = GridCurve.Evaluate((float)gridHandles[j].handleId / (float)gridLength);
                }
            }
        }
    }

    /// <summary>
    /// Unity destroys these objects at the end of the frame, while the arrays are dropped at once.
    /// The tracks themselves are kept and get fresh toggles in CreateGrid.
    /// </summary>
    void DestroyGrid()
    {
        foreach (var t in gridTracks)
        {
            for (int i = 0; i < t.toggles.Length; i++)
            {
                Destroy(t.toggles[i].gameObject);
            }
            t.toggles = null;
        }

        for (int i = 0; i < gridHandles.Length; i++)
        {
            Destroy(gridHandles[i].gameObject);
        }
        gridHandles = null;
    }
    #endregion

    /// <summary>
    /// Turns off each active handle through IsActive and then redraws. ReinitWholeGrid calls it
    /// while the old handles still exist.
    /// </summary>
    private void ResetCurve()
    {
        foreach(var h in gridHandles)
        {
            if (h.isActive)
            {
                h.IsActive = false;
            }
        }

        RefreshTangents();
        RefreshHandlePositions();
    }

    private void Start()
    {
        RefreshHandlePositions();

        // Uses SetTextWithoutNotify so the fields' change callbacks are not fired by these writes.
        tempoDisplay.SetTextWithoutNotify(musicManager.m_tempo.ToString("N0"));
        beatCountDisplay.SetTextWithoutNotify(beatCount.ToString());
        beatSubdivDisplay.SetTextWithoutNotify(beatSubdiv.ToString());
    }

    /// <summary>
    /// Adds a key at time _beatId / gridLength, taking the handle's current x as a width fraction.
    /// _silent skips the refresh so callers can batch several edits and refresh once.
    /// </summary>
    public void AddKey(int _beatId, bool _silent = false)
    {
        var time = ((float)_beatId / gridLength);
        var value = WorldToCurve(gridHandles[_beatId - 1].transform.localPosition.x);
        var keyframe = new Keyframe(time, value);
        GridCurve.AddKey(keyframe);

        if (_silent)
        {
            return;
        }

        RefreshTangents();
        RefreshHandlePositions();
    }

    public void RemoveKey(int _beatId, bool _silent = false)
    {
        // FindKeyId returns -1 when there is no key at this exact time, and that value is passed
        // on as is; InterpolateGrooves checks for a key before removing one.
        var id = FindKeyId(_beatId);
        GridCurve.RemoveKey(id);

        if (_silent)
        {
            return;
        }

        RefreshTangents();
        RefreshHandlePositions();
    }

    public void DragKey(int _beatId, bool _silent = false)
    {
        var handle = gridHandles[_beatId - 1];

        // compute position
        var worldMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        var localMousePos = transform.InverseTransformPoint(worldMousePos);
        // Turns the mouse x into a fractional step, then clamps it between the curve positions of
        // the neighbouring steps, so a handle cannot pass its neighbours. With 16 steps and
        // neighbours at curve values 0.25 and 0.375, it stays within steps 4..6.
        var gId = (localMousePos.x / gridWorldWidth) * gridLength;
        gId = Mathf.Clamp(gId, GridCurve.Evaluate((float)(_beatId - 1) / gridLength) * gridLength,
                                GridCurve.Evaluate((float)(_beatId + 1) / gridLength) * gridLength);

        // set handle position
        handle.transform.localPosition = Vector3.SmoothDamp(handle.transform.localPosition,
                                                            GridToWorld(gId),
                                                            ref handle.currentVelocity,
                                                            handle.smoothTime, Mathf.Infinity, Time.deltaTime);

        // apply changes
        var id = FindKeyId(_beatId);
        // keys returns a copy, so the edited keyframe must be written back with MoveKey.
        var keyframe = GridCurve.keys[id];
        keyframe.value = WorldToCurve(gridHandles[_beatId - 1].transform.localPosition.x);
        GridCurve.MoveKey(id, keyframe);

        if (_silent)
        {
            return;
        }

        RefreshTangents();
        RefreshHandlePositions();
    }

    /// <summary>
    /// Sets each key's tangents to the straight-line slopes to its neighbours, making the curve
    /// piecewise linear. Keys (0,0), (0.5,0.25) and (1,1) give slopes 0.5 and then 1.5. Changes go
    /// through a copy and are written back with MoveKey.
    /// </summary>
    void RefreshTangents()
    {
        //Recompute neibors tangents
        var keys = GridCurve.keys;
        for (int i = 1; i < keys.Length - 1; i++)
        {
            var slopeBefore = (keys[i].value - keys[i - 1].value) / (keys[i].time - keys[i - 1].time);
            var slopeAfter = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);

            keys[i].inTangent = slopeBefore;
            keys[i].outTangent = slopeAfter;
            keys[i - 1].outTangent = slopeBefore;
            keys[i + 1].inTangent = slopeAfter;
        }

        // With only two keys the loop above never runs, so both ends get slope 1; this is the
        // identity line when the keys are (0,0) and (1,1).
        if (keys.Length == 2)
        {
            keys[0].outTangent = 1f;
            keys[1].inTangent = 1f;
        }

        for (int i = 0; i < keys.Length; i++)
        {
            GridCurve.MoveKey(i, keys[i]);
        }
    }

    void RefreshHandlePositions()
    {
        for (int i = 0; i < gridHandles.Length; i++)
        {
            // With gridLength 16, handle 4 and curve(0.25) = 0.3, the handle sits at step 4.8,
            // that is at x = 0.3 * gridWorldWidth plus the offset.
            float stepPosition = GridCurve.Evaluate((float)gridHandles[i].handleId / (float)gridLength) * gridLength;
            gridHandles[i].transform.localPosition = GridToWorld(stepPosition);
            gridHandles[i].SetTimeRatio(stepPosition / gridLength);
            // Point i+1, because point 0 is the fixed start. The offset is subtracted so the line
            // is drawn from the grid's own origin.
            lineRendererPositions[i+1] = gridHandles[i].transform.localPosition - gridWorldOffset;
        }

        lineRenderer.SetPositions(lineRendererPositions);
    }

    int FindKeyId(int _beatId)
    {
        var searchedTime = ((float)_beatId / gridLength);
        for (int i = 0; i < GridCurve.keys.Length; i++)
        {
            var k = GridCurve.keys[i];
            // Exact float comparison matches because keys are created with the same _beatId /
            // gridLength division.
            if (k.time == searchedTime)
            {
                return i;
            }
        }

        return -1;
    }

    Vector3 GridToWorld(float _beat)
    {
        // Step 8 of 16 with width 18 gives x = 9, plus the offset.
        return (_beat / gridLength) * gridWorldWidth * Vector3.right + gridWorldOffset;
    }

    float WorldToCurve(float _x)
    {
        return _x / gridWorldWidth;
    }

    private void Update()
    {
        // Sends the play head to every shader each frame.
        Shader.SetGlobalFloat("_PlayHead", Convert.ToSingle(musicManager.GetPlayHeadPosition()));

        if (Input.GetMouseButtonUp(0))
        {
            currentAction = CurrentAction.None;
        }
    }

    public void ChangeTempo()
    {
        // Text that does not parse leaves the tempo unchanged, and the field is then rewritten
        // from the manager, so it shows the tempo in use, at least 1, with no decimals.
        if (float.TryParse(tempoDisplay.text, out float result))
        {
            musicManager.ChangeTempo(Mathf.Max(1f, result));
        }

        tempoDisplay.SetTextWithoutNotify(musicManager.m_tempo.ToString("N0"));
    }

    public void ClearAll()
    {
        ReinitWholeGrid(true);
    }

    public void ChangeBeatCount()
    {
        if (int.TryParse(beatCountDisplay.text, out int result))
        {
            result = Mathf.Max(1, result);
            // Rebuilds only when the count changes. A subdivision entry rebuilds every time it
            // parses.
            if (beatCount != result)
            {
                beatCount = result;
                ReinitWholeGrid();
            }
        }

        beatCountDisplay.SetTextWithoutNotify(beatCount.ToString());
    }
    public void ChangeBeatSubdiv()
    {
        if (int.TryParse(beatSubdivDisplay.text, out int result))
        {
            beatSubdiv = Mathf.Max(1, result);
            ReinitWholeGrid();
        }

        beatSubdivDisplay.SetTextWithoutNotify(beatSubdiv.ToString());
    }

    /// <summary>
    /// Order matters here. ResetCurve needs the old handles, grooveGridLength must be set before
    /// CreateGrid computes beat values, and tracks adapt only once the new toggles exist. _clearAll
    /// empties the patterns instead of adapting them.
    /// </summary>
    void ReinitWholeGrid(bool _clearAll = false)
    {
        ResetCurve();
        DestroyGrid();

        musicManager.grooveGridLength = beatCount;
        gridLength = beatCount * beatSubdiv;

        CreateGrid(true);
        foreach (var t in gridTracks)
        {
            if(!_clearAll)
                t.AdaptPatterns();
            else
                t.ClearPatterns();
        }
        musicManager.Restart();

        RefreshTangents();
        RefreshHandlePositions();
    }

    #region Interpolation utils

    /// <summary>
    /// Weights within 0.01 of 0 or 1 snap to that bound, so 0.995 becomes 1 and 0.004 becomes 0.
    /// </summary>
    const float CLEAN_THRESHOLD = 0.01f;

    /// <summary>
    /// Snapshots each handle's active flag and curve value into preset _storeId, which must lie
    /// within 0..3 to index grooves.
    /// </summary>
    public void StoreGroove(int _storeId)
    {
        var newGroove = new Groove();
        newGroove.groovePoints = new Groove.GroovePoint[gridHandles.Length];

        for(int i = 0; i < gridHandles.Length; i++)
        {
            Groove.GroovePoint newPoint = new Groove.GroovePoint();
            newPoint.active = gridHandles[i].IsActive;
            float value = GridCurve.Evaluate((float)gridHandles[i].handleId / (float)gridLength);
            newPoint.value = value;

            newGroove.groovePoints[i] = newPoint;
        }

        grooves[_storeId] = newGroove;
    }

    /// <summary>
    /// Blends the four stored grooves. The x sign picks preset 0 (negative, -0 included) or 1, and
    /// the y sign picks 2 or 3 the same way, so a negated zero picks the opposite preset. At the
    /// origin, weights are 0.5 for each direct and each opposite preset. As |x|+|y| grows, the
    /// opposite presets fade out.
    /// </summary>
    public void InterpolateGrooves(Vector2 _coordinates)
    {
        for(int i = 0; i < gridHandles.Length; i++)
        {
            var handle = gridHandles[i];
            // Removes old keys silently, so tangents and positions are refreshed only once, at the
            // end.
            if (FindKeyId(handle.handleId) >= 0)
            {
                RemoveKey(handle.handleId, true);
            }

            float noteTime = ((float)handle.handleId / (float)gridLength);
            Vector2 clamped_abs_coordinates = Vector2.zero;
            Vector2 clamped_abs_coordinate_bonus = Vector2.zero;
            Vector2 clamped_abs_coordinate_compl = Vector2.zero;
            // Mathf.Lerp clamps this to 1. From |x|+|y| >= 1, the direct weights equal |x| and |y|
            // and the opposite weights are 0.
            float poleness = Mathf.Abs(_coordinates.x) + Mathf.Abs(_coordinates.y);

            var value = SignToGrooveValue(_coordinates, i);
            var reversed_value = SignToGrooveValue(-_coordinates, i);
            var active = SignToGrooveActive(_coordinates, i);
            var reversed_active = SignToGrooveActive(-_coordinates, i);

            clamped_abs_coordinates = new Vector2(Mathf.Abs(_coordinates.x), Mathf.Abs(_coordinates.y));

            // direct weights
            clamped_abs_coordinate_bonus.x += 0.5f * (1f + Mathf.Abs(_coordinates.x));
            clamped_abs_coordinate_bonus.y += 0.5f * (1f + Mathf.Abs(_coordinates.y));

            // reversed weights
            clamped_abs_coordinate_compl.x += 0.5f * (1f - Mathf.Abs(_coordinates.x));
            clamped_abs_coordinate_compl.y += 0.5f * (1f - Mathf.Abs(_coordinates.y));

            // At (0.5, 0), with poleness 0.5, the direct weights are 0.625 for x and 0.25 for y,
            // and the opposite weights are 0.125 and 0.25. The value is their weighted mean over
            // the total of 1.25.
            Vector2 lerped = new Vector2(CleanWeight(Mathf.Lerp(clamped_abs_coordinate_bonus.x, clamped_abs_coordinates.x, poleness)),
                                    CleanWeight(Mathf.Lerp(clamped_abs_coordinate_bonus.y, clamped_abs_coordinates.y, poleness)));
            Vector2 reversed_lerped = new Vector2(CleanWeight(Mathf.Lerp(clamped_abs_coordinate_compl.x, 0f, poleness)),
                                    CleanWeight(Mathf.Lerp(clamped_abs_coordinate_compl.y, 0, poleness)));

            float finalValue = lerped.x * value.x + lerped.y * value.y + reversed_lerped.x * reversed_value.x + reversed_lerped.y * reversed_value.y;
            finalValue /= (lerped.x + lerped.y + reversed_lerped.x + reversed_lerped.y);


            // A point is active if any preset carrying a nonzero weight has it active.
            bool finalActive = (lerped.x > 0f ? active.Item1 : false)
                || (lerped.y > 0f ? active.Item2 : false)
                || (reversed_lerped.x > 0f ? reversed_active.Item1 : false)
                || (reversed_lerped.y > 0f ? reversed_active.Item2 : false);

            SetInterpolateMode(true);
            if(handle.isActive != finalActive)
            {
                handle.isActive = finalActive;
                handle.UpdateVisual();
            }

            // Keys are added only for active points; inactive steps are left to the line between
            // their neighbouring keys.
            if(finalActive)
            {
                GridCurve.AddKey(new Keyframe(noteTime, finalValue));
            }
        }

        RefreshTangents();
        RefreshHandlePositions();
    }

    /// <summary>
    /// _handleIndex indexes groovePoints, so each chosen preset needs at least as many points as
    /// there are handles.
    /// </summary>
    Vector2 SignToGrooveValue(Vector2 _coordinates, int _handleIndex)
    {
        return new Vector2(grooves[float.IsNegative(_coordinates.x) ? 0 : 1].groovePoints[_handleIndex].value,
            grooves[float.IsNegative(_coordinates.y) ? 2 : 3].groovePoints[_handleIndex].value);
    }

    Tuple<bool, bool> SignToGrooveActive(Vector2 _coordinates, int _handleIndex)
    {
        return new Tuple<bool, bool>(grooves[float.IsNegative(_coordinates.x) ? 0 : 1].groovePoints[_handleIndex].active,
            grooves[float.IsNegative(_coordinates.y) ? 2 : 3].groovePoints[_handleIndex].active);
    }

    float CleanWeight(float _weight)
    {
        if(_weight > 1f - CLEAN_THRESHOLD)
        {
            _weight = 1f;
        }
        else if (_weight < CLEAN_THRESHOLD)
        {
            _weight = 0f;
        }

        return _weight;
    }
    #endregion

    [Serializable]
    public class Groove
    {
        [Serializable]
        public struct GroovePoint
        {
            public bool active;
            public float value;
        }

        public GroovePoint[] groovePoints;
    }

    public enum CurrentAction { None, AddingNotes, RemovingNotes, Interpolating, Storing, Handles, Tempo, BeginningInteraction, };
}

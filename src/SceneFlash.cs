/*
 * Queues color-set transitions and plays them one at a time in Update. Each Record fades from one
 * preset toward another up to LMax, may hold for Wait seconds, and is then removed, with its
 * target becoming CurrentState. Once queues a single fade, and BackAndForth queues a fade out plus
 * a return fade. The component enables itself when something is queued and disables itself when
 * the queue empties.
 */
using System.Collections.Generic;
using App.Data;
using UnityEngine;

public class SceneFlash : MonoBehaviour {
    public ColorSet Cset;
    public int NumRecords;

    public List<Record> records = new List<Record>();
    public int CurrentState;

    [System.Serializable]
    public class Record {
        public int From, To;
        public float Wait, WaitTime, Weight, LMax;

        public float Time;
        public float Speed = 1;
    }

    /// <summary>
    /// From and To report the newest queued record, falling back to -1 or CurrentState when the
    /// queue is empty, so new fades chain from the last target.
    /// </summary>
    public int From() {
        return records.Count > 0 ? records[records.Count - 1].From : -1;
    }

    public int To() {
        return records.Count > 0 ? records[records.Count - 1].To : CurrentState;
    }

    private Record Last() {
        return records.Count > 0 ? records[records.Count - 1] : null;
    }

    // From / To color sets
    public void Once(int a, int b) {
        if (!Cset)
            return;

        Record r = new Record();
        r.From = a;
        r.To = b;
        r.LMax = Mathf.Clamp01(Cset.Presets[b].FadeMaxLerp);
        // Speed is scaled so that reaching LMax takes FadeSeconds: with FadeMaxLerp 0.5 and
        // FadeSeconds 2, Speed is 0.25 and Weight reaches 0.5 after 2 seconds.
        r.Speed = 1.0f / Cset.Presets[b].FadeSeconds * r.LMax;

        records.Add(r);
        enabled = true;

        NumRecords = records.Count;
    }

    public void Once(int to) {
        var last = Last();
        Once(last != null ? last.To : CurrentState, to);
    }

    public void Once(string to) {
        if (!Cset)
            return;

        var index = Cset.NameToIndex(to);
        if (index >= 0) {
            Once(index);
        }
    }

    public void BackAndForth(Transmitter t, float waitSec) {
        if (!Cset)
            return;

        var toIndex = 0;
        // Only presets 1 to 4 are searched for a name containing the transmitter's name; index 0
        // means no match, and nothing is queued.
        for (var i = 1; i < 5; i++) {
            var preset = Cset.Presets[i];
            if (preset.Name.Contains(t.ToString())) {
                toIndex = i;
                break;
            }
        }

        if (toIndex != 0) {
            var from = records.Count > 0 ? Last().To : CurrentState;
            BackAndForth(from, toIndex, waitSec);
        }
    }

    // From / To color sets
    public void BackAndForth(int a, int b, float waitSec) {
        if (!Cset)
            return;

        Once(a, b);
        var forward = Last();
        forward.Wait = waitSec;
        Once(b, a);
        var back = Last();
        // The return fade starts at 1 minus the forward peak; for example, a forward LMax of 0.7
        // gives a starting weight of 0.3 on the blend back toward a.
        back.Weight = 1.0f - forward.LMax;
    }

    public void BackAndForth(int to, float waitSec) {
        var last = Last();
        BackAndForth(last != null ? last.To : CurrentState, to, waitSec);
    }

    public void BackAndForth(string to, float waitSec) {
        if (!Cset)
            return;

        var index = Cset.NameToIndex(to);
        if (index >= 0) {
            BackAndForth(index, waitSec);
        }
    }

    public void Update() {
        if (records.Count == 0)
            return;

        var r = records[0];

        // A positive Time works as a start delay counted up to Wait, after which it resets to 0
        // and the fade goes ahead.
        if (r.Time > 0) {
            r.Time += Time.deltaTime;

            if (r.Time >= r.Wait) {
                r.Time = 0;
            } else {
                return;
            }
        }

        r.Weight += Time.deltaTime * r.Speed;

        // While Weight is within LMax, the blended preset is pushed to the scene each frame; after
        // that the record holds for Wait and then completes.
        if (r.Speed > 0 && r.Weight <= r.LMax) {
            ColorSet.Preset p = Cset.Lerp(r.From, r.To, r.Weight);
            Cset.PresetToScene(p);
        }
        // faded in, holding for the wait time
        else if (r.Wait > 0) {
            r.WaitTime += Time.deltaTime;

            if (r.WaitTime >= r.Wait) {
                r.Wait = 0;
            }
        }
        // fully faded
        else {
            // On completion the target becomes CurrentState, and the next queued record starts
            // playing on the following frame.
            CurrentState = r.To;
            records.RemoveAt(0);
            NumRecords = records.Count;

            enabled = records.Count > 0;
        }
    }
}

/*
 * At startup, wraps the chapter and stage lists set on this component in a new SpecData and passes
 * it to MetaDataManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameTest : MonoBehaviour
{
    public List<ChapterMeta> ChapterMetas;
    public List<StageMeta> StageMetas;
    void Start()
    {
        SpecData spec = new SpecData();
        spec.Chapter = ChapterMetas;
        spec.Stage = StageMetas;
        MetaDataManager.Instance.SetData(spec);
    }
}

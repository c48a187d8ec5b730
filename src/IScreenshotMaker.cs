/*
 * Contract for asynchronously capturing a screenshot from a chosen camera into a named file.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;


public interface IScreenshotMaker
    {
        void SetCamera(Camera camera);

        UniTask TakeScreenshot(string fileName);
    }

/*
 * Captures a 512-pixel-wide image from a chosen camera and passes it to the storage service as a
 * screenshot. TakeScreenshot first tries the render pipeline's capture hook, which downscales the
 * rendered frame on the GPU into a reused target. If HDR output is active, or the hook does not
 * fire within a few frames, it renders the camera into a temporary texture instead. Both paths end
 * in an asynchronous GPU readback that completes a shared completion source, and its bytes become
 * a Texture2D for saving. SetCamera must be called first.
 */
using System;
using Boxophobic.AtmosphericHeightFog;
using Cysharp.Threading.Tasks;
using Saves;
using Storage;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using Zenject;
using Time = UnityEngine.Time;

public class ScreenshotMaker : IScreenshotMaker
{
    private const int WIDTH = 512;
    private const int CAPTURE_WAIT_FRAMES = 3;
    private const int MAX_DOWNSCALE_STEPS = 5;

    private static readonly int[] DownscaleIds = CreateDownscaleIds();

    [Inject] private IStorageService _storageService;
    private Camera _camera;
    private RenderTexture _captureTarget;

    public void SetCamera(Camera camera)
    {
        _camera = camera;
    }

    public async UniTask TakeScreenshot(string fileName)
    {
        await UniTask.Yield(PlayerLoopTiming.EndOfFrame);
        await UniTask.Yield(PlayerLoopTiming.EndOfFrame);

        if (!_camera)
        {
            Debug.LogError("ScreenshotMaker: null camera");
            return;
        }

        var aspectRatio = (float)Screen.width / Screen.height;
        var width = WIDTH;
        // Height keeps the screen's aspect ratio: a 1920x1080 screen gives 512 / 1.78, about 288.
        // Max keeps the height at least 1.
        var height = Mathf.Max(1, Mathf.RoundToInt(WIDTH / aspectRatio));

        var tcs = new UniTaskCompletionSource<AsyncGPUReadbackRequest>();
        RenderTexture temp = null;
        if (!await TryCaptureRenderedFrame(width, height, tcs))
        {
            // The camera is checked again because frames have passed during the capture attempt.
            if (!_camera)
            {
                Debug.LogError("ScreenshotMaker: null camera");
                return;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("ScreenshotMaker: hdrp frame not captured, rendering camera");
            }

            temp = RenderCamera(width, height, tcs);
        }
        
        var request = await tcs.Task;
        // Only the fallback path creates a temporary texture. The capture target is kept for
        // reuse.
        if (temp)
        {
            temp.Release();
            UnityEngine.Object.Destroy(temp);
        }
        if (request.hasError)
        {
            Debug.LogError("ScreenshotMaker: gpu readback failed");
            return;
        }

        Texture2D texture;
        UniTask saveTask;
        using (SaveProfilerMarkers.ScreenshotTexture.Auto())
        {
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // The raw bytes fit because both paths read back RGBA32 at width by height.
            texture.LoadRawTextureData(request.GetData<byte>());
            texture.Apply();
            saveTask = _storageService.SaveScreenshot(fileName, texture);
        }

        await saveTask;
    }

    private async UniTask<bool> TryCaptureRenderedFrame(int width, int height,
        UniTaskCompletionSource<AsyncGPUReadbackRequest> tcs)
    {
        // While HDR output is active, the hook is skipped and TakeScreenshot renders the camera
        // directly.
        if (SystemInfo.hdrDisplaySupportFlags.HasFlag(HDRDisplaySupportFlags.Supported)
            && HDROutputSettings.main.active)
        {
            return false;
        }

        var camera = _camera;
        var target = GetCaptureTarget(width, height);
        var sourceWidth = camera.pixelWidth;
        var sourceHeight = camera.pixelHeight;
        var captured = false;
        // The hook can fire on several frames before removal, so the captured flag lets only the
        // first call record commands.
        void Capture(RenderTargetIdentifier source, CommandBuffer cmd)
        {
            if (captured)
            {
                return;
            }

            captured = true;
            Downscale(cmd, source, sourceWidth, sourceHeight, target);
            cmd.RequestAsyncReadback(target, 0, TextureFormat.RGBA32, request => tcs.TrySetResult(request));
        }

        CameraCaptureBridge.AddCaptureAction(camera, Capture);
        try
        {
            // Waits at most CAPTURE_WAIT_FRAMES frame ends. The finally block removes the action
            // even if the wait throws.
            for (var i = 0; i < CAPTURE_WAIT_FRAMES && !captured; i++)
            {
                await UniTask.Yield(PlayerLoopTiming.EndOfFrame);
            }
        }
        finally
        {
            CameraCaptureBridge.RemoveCaptureAction(camera, Capture);
        }

        return captured;
    }

    /// <summary>
    /// While both halved sizes still cover the target, and for at most MAX_DOWNSCALE_STEPS steps,
    /// halves the source into temporary HDR textures, then blits the last level into the target.
    /// Example: from 2048x1152 to 512x288 it halves twice, to 1024x576 and then 512x288, before the
    /// final blit.
    /// </summary>
    private static void Downscale(CommandBuffer cmd, RenderTargetIdentifier source, int width, int height,
        RenderTexture target)
    {
        var current = source;
        var steps = 0;
        while (steps < MAX_DOWNSCALE_STEPS
               && width / 2 >= target.width
               && height / 2 >= target.height)
        {
            width /= 2;
            height /= 2;

            var id = DownscaleIds[steps];
            cmd.GetTemporaryRT(id, width, height, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR,
                RenderTextureReadWrite.Linear);
            cmd.Blit(current, id);
            current = id;
            steps++;
        }

        cmd.Blit(current, target);
        // The temporaries are released after the final blit is recorded, because that blit reads
        // from the last one.
        for (var i = 0; i < steps; i++)
        {
            cmd.ReleaseTemporaryRT(DownscaleIds[i]);
        }
    }

    /// <summary>
    /// Keeps one target per size. A size change releases and destroys the old texture before a new
    /// one is made.
    /// </summary>
    private RenderTexture GetCaptureTarget(int width, int height)
    {
        if (_captureTarget)
        {
            if (_captureTarget.width != width || _captureTarget.height != height)
            {
                _captureTarget.Release();
                UnityEngine.Object.Destroy(_captureTarget);
                _captureTarget = null;
            }
        }

        if (!_captureTarget)
        {
            _captureTarget = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);
        }

        if (!_captureTarget.IsCreated())
        {
            _captureTarget.Create();
        }

        return _captureTarget;
    }

    private RenderTexture RenderCamera(int width, int height,
        UniTaskCompletionSource<AsyncGPUReadbackRequest> tcs)
    {
        using (SaveProfilerMarkers.ScreenshotRender.Auto())
        {
            var temp = new RenderTexture(width, height, 24);
            // The camera's previous target texture is put back after the one-off render.
            var prevTarget = _camera.targetTexture;
            _camera.targetTexture = temp;
            _camera.Render();
            _camera.targetTexture = prevTarget;
            AsyncGPUReadback.Request(temp, 0, TextureFormat.RGBA32, request => tcs.TrySetResult(request));
            return temp;
        }
    }

    /// <summary>
    /// Resolves one shader property ID per downscale step, so Downscale can index them by step.
    /// </summary>
    private static int[] CreateDownscaleIds()
    {
        var ids = new int[MAX_DOWNSCALE_STEPS];
        for (var i = 0; i < ids.Length; i++)
        {
            ids[i] = Shader.PropertyToID($"_ScreenshotDownscale{i}");
        }

        return ids;
    }
}

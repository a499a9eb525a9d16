/*
 * Queries Android through the Java bridge. GetGLES2IntValue reads one integer of GL ES 2.0 state,
 * and AntiAliasing uses it to tell whether the current framebuffer has multisample buffers.
 * GetAPILevel asks the current Unity activity for the platform API level.
 */
using UnityEngine;

public static class AndroidDeviceSupport
{
    static Notify notify = new Notify(typeof(AndroidDeviceSupport).Name);

    public enum GLConstants {
        GL_SAMPLE_BUFFERS = 0x80A8,
        GL_SAMPLES = 0x80A9,
    }

    /// <summary>
    /// Returns true only when GL_SAMPLE_BUFFERS reads above zero, for example 1 on a multisampled
    /// surface and 0 otherwise.
    /// </summary>
    public  static bool AntiAliasing(){
        bool antialiasing = false;
        int GL_SAMPLE_BUFFERS = GetGLES2IntValue(GLConstants.GL_SAMPLE_BUFFERS);
        int GL_SAMPLES = GetGLES2IntValue(GLConstants.GL_SAMPLES);
        if(GL_SAMPLE_BUFFERS > 0){
            antialiasing = true;        
        }
        return antialiasing;
    }

    public static int GetGLES2IntValue(GLConstants glConst){
        int result = 0 ;

        AndroidJavaClass sClass = new AndroidJavaClass("android.opengl.GLES20");
        AndroidJavaClass buffer = new AndroidJavaClass("java.nio.IntBuffer");

        // glGetIntegerv writes into a Java buffer, so a one-element IntBuffer is allocated and
        // element 0 is read back after the call.
        AndroidJavaObject outPut = buffer.CallStatic<AndroidJavaObject>("allocate",1);

        sClass.CallStatic("glGetIntegerv",(int)glConst,outPut);
        result = outPut.Call<int>("get",0);


        return result;
    }

    public static int GetAPILevel(){
        int apiLevel = 0;
        AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        apiLevel = unityActivity.Call<int>("getAPILevel");
        return apiLevel;
    }
}

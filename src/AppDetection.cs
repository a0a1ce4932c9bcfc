using UnityEngine;

public class AppDetection {

	private static AppDetection instance;                                                       // Apenas uma instancia
	private IAppDetection appDetection;

	private AppDetection() {
        // Always the Android checker, whatever platform runs.
        appDetection = new AppDetectionAndroid();
	}

    public static AppDetection GetInstance() {
        // Built on first call; every later call returns this same checker.
        if (instance == null) {
            instance = new AppDetection();
        }

        return instance;
    }

    //Recebe o bundleId de determinado aplicativo e retorna se existe ou não
    public bool HasApplication(string bundleId) {
        return appDetection.IsInstalled(bundleId);
    }
}

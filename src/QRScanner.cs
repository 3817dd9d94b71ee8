/*
 * Wraps a QR decoding controller behind a toggle. Scan starts or stops it depending on whether the
 * scanner object is active. A finished scan stops it and broadcasts FoundQRCode with the text to
 * the receiver hierarchy, and starting or stopping also switches the main menu's scanner mode.
 */
using SmartLocalization;
using UnityEngine;

public class QRScanner : MonoBehaviour
{
	public GameObject qr;
	public GameObject receiver;
	public QRCodeDecodeController qrCodeController;
	public MainMenu mainMenu;


	private void Start()
	{
		qrCodeController.onQRScanFinished += OnQRScanFinished;
		qr.SetActive(false);
	}

	private void OnDestroy()
	{
		qrCodeController.onQRScanFinished -= OnQRScanFinished;
		qrCodeController.StopWork();
		qr.SetActive(false);
	}

	public void Scan()
	{
		if (Application.platform == RuntimePlatform.OSXEditor)
		{
			SendMessage("FoundQRCode");
			return;
		}
		
		if (qr.activeSelf)
			StopScanner();
		else
			StartScanner();
	}

	private void OnQRScanFinished(string strResult)
	{
		StopScanner();

			receiver.BroadcastMessage("FoundQRCode", strResult);
	}

	public void StartScanner()
	{
		qr.SetActive(true);
		mainMenu.ToggleQRcodeScannerMode(true);
		
		qrCodeController.Reset();
		qrCodeController.StartWork();
	}

	public void StopScanner()
	{
		// The guard makes StopScanner harmless when the scanner is idle, as it is on most back
		// presses.
		if (qr.activeSelf)
		{
			qrCodeController.StopWork();
			qr.SetActive(false);
			mainMenu.ToggleQRcodeScannerMode(false);
		}
	}
}

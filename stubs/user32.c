/* Stand-in for Windows' user32.dll (FindWindow, SendMessageTimeout) as used by
 * 001_CfgEditor (CfgEditor.Interop.MCAMessage), built as libuser32.so beside CfgEditor.exe.
 * No tool tray runs here: FindWindow finds a window only if the environment variable
 * USER32_WINDOW names one as "<class>|<title>"; SendMessageTimeout writes each message
 * it is asked to send to standard error. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

/* Returns 1 for the window named in USER32_WINDOW (a null class or title matches any), else 0. */
intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
	const char *window = getenv("USER32_WINDOW");
	const char *bar;
	if (window == NULL || (bar = strchr(window, '|')) == NULL)
		return 0;
	if (lpClassName != NULL && (strlen(lpClassName) != (size_t)(bar - window) ||
		strncmp(lpClassName, window, bar - window) != 0))
		return 0;
	if (lpWindowName != NULL && strcmp(lpWindowName, bar + 1) != 0)
		return 0;
	return 1;
}

/* Reports the message; it is delivered (result 1) only to a window FindWindow found. */
intptr_t SendMessageTimeout(intptr_t hWnd, uint32_t Msg, intptr_t wParam, intptr_t lParam,
	uint32_t fuFlags, uint32_t uTimeout, intptr_t *lpdwResult)
{
	fprintf(stderr, "SendMessageTimeout hwnd=0x%lx msg=0x%X wParam=0x%lx lParam=0x%lx flags=%u timeout=%u\n",
		(long)hWnd, (unsigned)Msg, (long)wParam, (long)lParam, (unsigned)fuFlags, (unsigned)uTimeout);
	if (lpdwResult != NULL)
		*lpdwResult = 0;
	return hWnd == 1 ? 1 : 0;
}

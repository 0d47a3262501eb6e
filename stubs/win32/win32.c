/*
 * Stand-in for the Win32 entry points the Windows Forms program imports (user32, kernel32,
 * shell32), which Linux lacks. Mono looks for lib<name>.so beside the exe for <name>.dll, so
 * the build compiles this file into libuser32.so, libkernel32.so and libshell32.so there.
 * Plain: no window hook is ever called back, and IsUserAnAdmin answers false, because Mono has
 * no COM and the program's firewall branch cannot run here (README.md, stubs/).
 */
#include <stdint.h>
#include <string.h>
#include <pthread.h>

typedef struct { int32_t Left, Top, Right, Bottom; } RECT;

/* user32 */
intptr_t GetWindowLong(intptr_t hWnd, int32_t nIndex) { return 0; }
intptr_t SetWindowsHookEx(int32_t idHook, void *lpfn, intptr_t hInstance, intptr_t threadId) { return 0; }
int32_t UnhookWindowsHookEx(intptr_t hHook) { return 1; }
intptr_t CallNextHookEx(intptr_t hHook, int32_t nCode, intptr_t wParam, intptr_t lParam) { return 0; }
int32_t GetWindowRect(intptr_t hWnd, RECT *lpRect) { memset(lpRect, 0, sizeof *lpRect); return 0; }
int32_t SetWindowPos(intptr_t hWnd, intptr_t after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags) { return 0; }

/* kernel32 */
intptr_t GetCurrentThreadId(void) { return (intptr_t)pthread_self(); }

/* shell32 */
int32_t IsUserAnAdmin(void) { return 0; }

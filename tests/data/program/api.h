typedef enum { API_OK, API_FAILED } api_status;
typedef int (*api_callback) (int value);

api_status api_open (const char *name, api_callback callback);
int api_close (int handle);
int api_unused (void);

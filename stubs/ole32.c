/*
 * A stand-in for CoRegisterMessageFilter of Windows' COM library (ole32.dll), which these machines
 * lack. Built into the tests' output folder as libole32.so, where Mono finds it for
 * DllImport("ole32.dll"). Per thread it keeps the filter registered and hands back the one before.
 */
typedef struct IUnknown IUnknown;

typedef struct
{
	long (*QueryInterface)(IUnknown *self, const void *iid, void **object);
	unsigned long (*AddRef)(IUnknown *self);
	unsigned long (*Release)(IUnknown *self);
} IUnknownVtbl;

struct IUnknown
{
	const IUnknownVtbl *lpVtbl;
};

static __thread IUnknown *current;

int CoRegisterMessageFilter(IUnknown *newFilter, IUnknown **oldFilter)
{
	/* Kept, as by Windows: the caller's wrapper is released after the call. */
	if(newFilter)
		newFilter->lpVtbl->AddRef(newFilter);
	/* The previous filter's reference passes to the caller. */
	*oldFilter = current;
	current = newFilter;
	return 0;
}

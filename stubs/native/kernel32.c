/*
 * Stand-in for kernel32 CreateFile, the one Windows file call the local copy makes. Mono wraps a
 * SafeFileHandle in a FileStream only when the handle belongs to its own io layer (a plain
 * descriptor from open(2) is refused as an invalid handle), so the file is opened by Mono's own
 * System.IO.MonoIO.Open through the embedding API that the mono executable exports.
 */
#include <errno.h>
#include <stdint.h>
#include <stddef.h>

typedef struct _MonoObject MonoObject;
typedef struct _MonoString MonoString;
typedef struct _MonoDomain MonoDomain;
typedef struct _MonoImage MonoImage;
typedef struct _MonoClass MonoClass;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoMethodDesc MonoMethodDesc;

extern MonoDomain *mono_domain_get(void);
extern MonoImage *mono_get_corlib(void);
extern MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
extern MonoMethodDesc *mono_method_desc_new(const char *name, int include_namespace);
extern MonoMethod *mono_method_desc_search_in_class(MonoMethodDesc *desc, MonoClass *klass);
extern void mono_method_desc_free(MonoMethodDesc *desc);
extern MonoString *mono_string_new(MonoDomain *domain, const char *text);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define ERROR_INVALID_FUNCTION 1

/*
 * The share modes and creation dispositions have the values of FileShare and FileMode, so they
 * pass unchanged; the attributes (no buffering) are not mapped. The name comes as UTF-8.
 */
intptr_t CreateFile(const char *fileName, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
	uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
	static MonoMethod *open = NULL;
	int32_t mode = (int32_t)creationDisposition;
	int32_t access = ((desiredAccess & GENERIC_READ) ? 1 : 0) | ((desiredAccess & GENERIC_WRITE) ? 2 : 0);
	int32_t share = (int32_t)shareMode;
	int32_t options = 0;
	int32_t error = 0;
	MonoObject *exc = NULL;
	MonoObject *result;
	void *args[6];

	if (open == NULL)
	{
		MonoMethodDesc *desc = mono_method_desc_new(":Open(string,FileMode,FileAccess,FileShare,FileOptions,MonoIOError&)", 0);
		open = mono_method_desc_search_in_class(desc, mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO"));
		mono_method_desc_free(desc);
	}
	if (open == NULL)
	{
		errno = ERROR_INVALID_FUNCTION;
		return -1;
	}
	args[0] = mono_string_new(mono_domain_get(), fileName);
	args[1] = &mode;
	args[2] = &access;
	args[3] = &share;
	args[4] = &options;
	args[5] = &error;
	result = mono_runtime_invoke(open, NULL, args, &exc);
	if (exc != NULL || result == NULL)
	{
		errno = ERROR_INVALID_FUNCTION;
		return -1;
	}
	/* MonoIO reports Windows error codes, which the caller reads back as the last error. */
	if (*(intptr_t *)mono_object_unbox(result) == -1)
		errno = error;
	return *(intptr_t *)mono_object_unbox(result);
}
